/*
 * Wraps one agent status code as a bindable object whose name and image are worked out from the
 * code through AgentState on every read. Setting Value to a new code raises change events for
 * Value, name and image together. Implicit conversions let callers pass plain ints in and out.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Windows.Storage;
using System;

namespace ZalsaTor.Models.Data
{
    public class AgentStateInfo : INotifyPropertyChanged
{
    private int _value;

    public AgentStateInfo(int value = AgentState.OFFLINE)
    {
        _value = value;
    }

    public int Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
                // name and image have no setters, so their events are raised here; without them,
                // bound text and icons would keep showing the old state.
                OnPropertyChanged(nameof(name));
                OnPropertyChanged(nameof(image)); 
            }
        }
    }

    public string name => AgentState.GetAgentStatusTextSimple(_value);

    public ImageSource image
    {
        get
        {
            try
            {
                    var imageFileName = AgentState.GetImageFileNameForAgentStatus(_value);
                    if (imageFileName != null)
                        return new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/StatusIcons/" + imageFileName));
                    else
                        return new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/StatusIcons/offline.png"));
            }
            catch (Exception)
            {
                // If building the Uri or the BitmapImage throws, the binding receives null and
                // shows no icon.
                return null;
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A null instance converts to OFFLINE (100). Converting from an int always creates a new
    /// instance; for example 3 gives one whose name is On Call.
    /// </summary>
    public static implicit operator int(AgentStateInfo state) => state?.Value ?? AgentState.OFFLINE;
    public static implicit operator AgentStateInfo(int value) => new AgentStateInfo(value);

    public override string ToString()
    {
        return name;
    }
}

}
