using System.ComponentModel;

namespace ZalsaTor.Models
{
    /// <summary>
    /// A labelled phone number for a patient; the setters raise no change notification, so bound
    /// views do not see updates.
    /// </summary>
    public class PhoneNumber : INotifyPropertyChanged
    {
        /// <summary>
        /// The region a number without a country code is read in: libphonenumber's code for the UK.
        /// </summary>
        public const string UK_Alpha2 = "GB";

        private string? _label;
        private ParsedPhoneNumber? _number;

        public PhoneNumber()
        {
        }

        public string? Label
        {
            get => _label;
            set => _label = value;
        }

        public ParsedPhoneNumber? Number
        {
            get => _number;
            set => _number = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
