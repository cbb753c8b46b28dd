/*
 * Supplies a command object for MVVM binding and a set of value converters. XAML bindings call
 * Convert to turn view-model values (booleans, numbers, nulls, strings, segment enums) into
 * brushes, visibility, labels or checked states, and call ConvertBack on two-way bindings where it
 * is implemented. Two JSON converters let AgentConfiguration and QueueConfiguration be read either
 * as nested objects or as JSON text held inside a string. No type keeps shared state: each
 * converter works only from its arguments, plus the two brush properties in BoolToBrushConverter.
 */
namespace ZalsaTor.Commands
{
    /// <summary>
    /// Simple RelayCommand implementation for MVVM command binding.
    /// </summary>
    public class RelayCommand : global::System.Windows.Input.ICommand
    {
        /// <summary>
        /// Action run by Execute; the constructor guarantees it is never null.
        /// </summary>
        private readonly global::System.Action<object> _execute;
        /// <summary>
        /// Optional predicate; when null the command counts as always executable.
        /// </summary>
        private readonly global::System.Func<object, bool> _canExecute;

        public RelayCommand(global::System.Action<object> execute, global::System.Func<object, bool> canExecute = null)
        {
            // Rejecting a null action here makes the error appear at construction instead of as a
            // NullReferenceException on the first Execute.
            _execute = execute ?? throw new global::System.ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        /// <summary>
        /// Only RaiseCanExecuteChanged raises this event, so callers must invoke it whenever the
        /// state read by _canExecute changes, or bound controls keep their old enabled state.
        /// </summary>
        public event global::System.EventHandler CanExecuteChanged;

        /// <summary>
        /// Comparing with false makes a missing predicate count as executable: null != false is
        /// true, true != false is true, and only a predicate returning false gives false.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) != false;
        /// <summary>
        /// Does not call CanExecute itself, so code invoking Execute directly must check first if
        /// that matters.
        /// </summary>
        public void Execute(object parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, global::System.EventArgs.Empty);
    }
}
namespace ZalsaTor.Converters
{
    /// <summary>
    /// Converts AgentConfiguration objects to/from JSON
    /// </summary>
    public class AgentConfigurationConverter : Newtonsoft.Json.JsonConverter<global::ZalsaTor.Models.Data.AgentConfiguration>
    {
        /// <summary>
        /// Accepts a String token holding serialized JSON, for example "{\"a\":1}", or an inline
        /// object; any other token, including Null, yields null.
        /// </summary>
        public override global::ZalsaTor.Models.Data.AgentConfiguration ReadJson(Newtonsoft.Json.JsonReader reader, global::System.Type objectType, global::ZalsaTor.Models.Data.AgentConfiguration existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
            {
                // For a String token, reader.Value is the string text.
                var jsonString = (string)reader.Value;
                // Empty, whitespace-only and the literal text null all map to null before any
                // parsing is attempted.
                if (string.IsNullOrWhiteSpace(jsonString) || jsonString == "null")
                    return null;

                try
                {
                    // Parses with JsonConvert's default settings, not those of the serializer
                    // passed in.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<global::ZalsaTor.Models.Data.AgentConfiguration>(jsonString);
                }
                catch (global::System.Exception)
                {
                    // Malformed text is swallowed and becomes null rather than failing the
                    // surrounding document.
                    return null;
                }
            }
            else if (reader.TokenType == Newtonsoft.Json.JsonToken.StartObject)
            {
                // Handle case where it's already an object
                var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);
                // JObject.Load consumes the whole object and advances the reader past it, which
                // the caller expects after ReadJson returns.
                return jObject.ToObject<global::ZalsaTor.Models.Data.AgentConfiguration>();
            }

            // Reached for tokens such as Null, numbers or arrays.
            return null;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, global::ZalsaTor.Models.Data.AgentConfiguration value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Writes through the caller's serializer without wrapping the output in a string, so a
            // written value is read back by the StartObject branch, not the String branch.
            serializer.Serialize(writer, value);
        }
    }
    /// <summary>
    /// Converts boolean to appropriate brush color
    /// </summary>
    public class BoolToBrushConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Returned for true; if never set in XAML, Convert returns null.
        /// </summary>
        public global::Microsoft.UI.Xaml.Media.Brush TrueBrush { get; set; }

        /// <summary>
        /// Returned for false and for any non-bool input.
        /// </summary>
        public global::Microsoft.UI.Xaml.Media.Brush FalseBrush { get; set; }

        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is bool boolValue)
            {
                return boolValue ? TrueBrush : FalseBrush;
            }
            // Covers null and values of other types, for example an int 1 still gives FalseBrush.
            return FalseBrush;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only; a two-way binding that writes back will throw.
            throw new global::System.NotImplementedException();
        }
    }
    /// <summary>
    /// Maps true to the incoming-call label; false, null or any non-bool value gives the
    /// outgoing-call label.
    /// </summary>
    public class BoolToCallDirectionConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is bool isInbound && isInbound)
                return "📞 Incoming call";
            else
                return "📞 Outgoing call";
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only, like the other throwing converters.
            throw new global::System.NotImplementedException();
        }
    }
    /// <summary>
    /// Converter for boolean to visibility
    /// </summary>
    public class BoolToVisibilityConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {

        /// <summary>
        /// Only a boxed true gives Visible; false, null and non-bool values give Collapsed.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is bool boolean && boolean)
                return global::Microsoft.UI.Xaml.Visibility.Visible;
            return global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // Visible maps back to true; Collapsed, or a value that is not a Visibility, maps to
            // false.
            return value is global::Microsoft.UI.Xaml.Visibility visibility && visibility == global::Microsoft.UI.Xaml.Visibility.Visible;
        }
    }
    /// <summary>
    /// Simple boolean negation converter
    /// </summary>
    public class BooleanNegationConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is bool boolValue)
                return !boolValue;
            // A null or non-bool source therefore shows as true, for example enabling a control
            // when the bound flag is missing.
            return true; // Default to true if not a boolean
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is bool boolValue)
                return !boolValue;
            // Asymmetric with Convert: a non-bool here gives false, not true.
            return false;
        }
    }
    /// <summary>
    /// Converts integer to visibility (Visible if > 0, Collapsed otherwise)
    /// </summary>
    public class IntToVisibilityConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Only a positive int is Visible: 3 gives Visible, while 0, -2 and non-int values such as
        /// a long or double give Collapsed.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is int intValue && intValue > 0)
                return global::Microsoft.UI.Xaml.Visibility.Visible;
            return global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // The original count cannot be recovered, so writing back yields 1 for Visible and 0
            // otherwise.
            if (value is global::Microsoft.UI.Xaml.Visibility visibility && visibility == global::Microsoft.UI.Xaml.Visibility.Visible)
                return 1;
            return 0;
        }
    }
    /// <summary>
    /// Lets several checkable controls share one JournalSegment property, each passing its segment
    /// name as ConverterParameter; Enum.TryParse is case-sensitive here and also accepts numeric
    /// strings.
    /// </summary>
    public class JournalSegmentToIsCheckedConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is global::ZalsaTor.Models.JournalSegment currentSegment && parameter is string targetSegmentStr)
            {
                if (global::System.Enum.TryParse<global::ZalsaTor.Models.JournalSegment>(targetSegmentStr, out var targetSegment))
                {
                    // True only for the control whose parameter names the current segment.
                    return currentSegment == targetSegment;
                }
            }
            return false;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // Only a control turning checked supplies a value; unchecking returns null.
            if (value is bool isChecked && isChecked && parameter is string targetSegmentStr)
            {
                if (global::System.Enum.TryParse<global::ZalsaTor.Models.JournalSegment>(targetSegmentStr, out var targetSegment))
                {
                    return targetSegment;
                }
            }
            // Also reached when the parameter is missing or not a valid segment name.
            return null;
        }
    }
    /// <summary>
    /// Converts int to bool (true if non-zero)
    /// </summary>
    public class NotZeroToBoolConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Only int and double are recognised; other numeric types such as long or decimal give
        /// false even when non-zero.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is int intValue)
                return intValue != 0;
            if (value is double doubleValue)
                return doubleValue != 0;
            return false;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only.
            throw new global::System.NotImplementedException();
        }
    }
    /// <summary>
    /// Converts null to Collapsed, non-null to Visible
    /// </summary>
    public class NullToVisibilityConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Inverse of NullToVisibleConverter: any non-null value, even an empty string, gives
        /// Visible.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            return value == null ? global::Microsoft.UI.Xaml.Visibility.Collapsed : global::Microsoft.UI.Xaml.Visibility.Visible;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only.
            throw new global::System.NotImplementedException();
        }
    }
    /// <summary>
    /// Converts null to Visible, non-null to Collapsed
    /// </summary>
    public class NullToVisibleConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        /// <summary>
        /// Visible only for null, letting placeholder content show while a value is absent.
        /// </summary>
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            return value == null ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only.
            throw new global::System.NotImplementedException();
        }
    }
    /// <summary>
    /// Converts QueueConfiguration objects to/from JSON
    /// </summary>
    public class QueueConfigurationConverter : Newtonsoft.Json.JsonConverter<global::ZalsaTor.Models.Data.QueueConfiguration>
    {
        /// <summary>
        /// Same rules as AgentConfigurationConverter.ReadJson: string-encoded JSON is parsed with
        /// default settings, blank or literal null text and parse failures give null, and an inline
        /// object is loaded directly.
        /// </summary>
        public override global::ZalsaTor.Models.Data.QueueConfiguration ReadJson(Newtonsoft.Json.JsonReader reader, global::System.Type objectType, global::ZalsaTor.Models.Data.QueueConfiguration existingValue, bool hasExistingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
            {
                var jsonString = (string)reader.Value;
                if (string.IsNullOrWhiteSpace(jsonString) || jsonString == "null")
                    return null;

                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<global::ZalsaTor.Models.Data.QueueConfiguration>(jsonString);
                }
                catch (global::System.Exception)
                {
                    return null;
                }
            }
            else if (reader.TokenType == Newtonsoft.Json.JsonToken.StartObject)
            {
                // Handle case where it's already an object
                var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);
                return jObject.ToObject<global::ZalsaTor.Models.Data.QueueConfiguration>();
            }

            return null;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, global::ZalsaTor.Models.Data.QueueConfiguration value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Written as a plain value through the caller's serializer, so it is read back through
            // the StartObject branch.
            serializer.Serialize(writer, value);
        }
    }
    /// <summary>
    /// PatientSegment counterpart of JournalSegmentToIsCheckedConverter: the parameter names the
    /// segment a control stands for, and Convert returns true only when the bound segment matches
    /// it.
    /// </summary>
    public class SegmentToIsCheckedConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is global::ZalsaTor.Models.PatientSegment segment && parameter is string levelStr)
            {
                if (global::System.Enum.TryParse<global::ZalsaTor.Models.PatientSegment>(levelStr, out var level))
                {
                    return segment == level;
                }
            }
            return false;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // Returns the parsed segment only when the control becomes checked; unchecking or an
            // unparsable parameter gives null.
            if (value is bool isChecked && isChecked && parameter is string levelStr)
            {
                if (global::System.Enum.TryParse<global::ZalsaTor.Models.PatientSegment>(levelStr, out var level))
                {
                    return level;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Shows an element only while the bound PatientSegment equals the segment named in the
    /// parameter; an unparsable parameter or non-segment value gives Collapsed.
    /// </summary>
    public class SegmentToVisibilityConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            if (value is global::ZalsaTor.Models.PatientSegment segment && parameter is string levelStr)
            {
                if (global::System.Enum.TryParse<global::ZalsaTor.Models.PatientSegment>(levelStr, out var level))
                {
                    return (segment == level) ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
                }
            }
            return global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // Returns null instead of throwing, so an accidental two-way binding does not raise an
            // exception here.
            return null;
        }
    }
    public class StringNullOrEmptyToVisibilityConverter : global::Microsoft.UI.Xaml.Data.IValueConverter
    {
        public object Convert(object value, global::System.Type targetType, object parameter, string language)
        {
            // Non-string values become null through the as cast and so collapse: an int 5 gives
            // Collapsed, as do "" and "   ", while "a" gives Visible.
            return string.IsNullOrWhiteSpace(value as string) ? global::Microsoft.UI.Xaml.Visibility.Collapsed : global::Microsoft.UI.Xaml.Visibility.Visible;
        }

        public object ConvertBack(object value, global::System.Type targetType, object parameter, string language)
        {
            // One-way only.
            throw new global::System.NotImplementedException();
        }
    }
}
