/*
 * Models the contact method choices on the login screen. Each LoginContactMethodOption carries a
 * method, a label, a selection flag and a collection of LoginWebRtcSessionOption entries, and the
 * visibility of the panel for those entries is a separate bound property. Only IsSelected and
 * WebRtcSessionSelectionVisibility raise PropertyChanged. Method, Label, the session collection
 * and PreferThisDevice use plain setters, so bindings pick up changes to them only when they
 * re-read the object.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZalsaTor.Enums;
using Microsoft.UI.Xaml;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Contact method presented on the login screen. VoIP optionally exposes SIP WebRTC device (failover) choices.
    /// </summary>
    public class LoginContactMethodOption : INotifyPropertyChanged
    {
        private bool _isSelected;
        /// <summary>
        /// Starts as Collapsed, so the session choice panel stays hidden until code sets it to
        /// Visible.
        /// </summary>
        private Visibility _webRtcSessionSelectionVisibility = Visibility.Collapsed;
        private ContactMethod _method;
        private string _label = string.Empty;
        /// <summary>
        /// Starts as an empty collection so bindings have a list from the start; the setter stores
        /// whatever it is given, including null, and raises no notification.
        /// </summary>
        private ObservableCollection<LoginWebRtcSessionOption> _webRtcSessionOptions = new();

        public ContactMethod Method
        {
            get => _method;
            set => _method = value;
        }

        /// <summary>Text shown on the button for this channel (e.g. SIP WebRTC vs desk phone label).</summary>
        public string Label
        {
            get => _label;
            set => _label = value;
        }

        public ObservableCollection<LoginWebRtcSessionOption> WebRtcSessionOptions
        {
            get => _webRtcSessionOptions;
            // Replacing the collection goes unnoticed by bindings, whereas adding to or removing
            // from the existing ObservableCollection notifies through the collection itself.
            set => _webRtcSessionOptions = value;
        }

        public Visibility WebRtcSessionSelectionVisibility
        {
            get => _webRtcSessionSelectionVisibility;
            set
            {
                // Returning early on an equal value prevents a redundant notification.
                if (_webRtcSessionSelectionVisibility == value)
                    return;
                _webRtcSessionSelectionVisibility = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WebRtcSessionSelectionVisibility)));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // An unchanged value returns before the event, so only real selection flips are
                // reported.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// One failover target offered when Voice is selected on login.
    /// </summary>
    public class LoginWebRtcSessionOption : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _label = string.Empty;
        private bool _preferThisDevice;

        public string Label
        {
            get => _label;
            set => _label = value;
        }

        /// <summary>
        /// This is a plain flag with no notification; it is read alongside Label and IsSelected.
        /// </summary>
        public bool PreferThisDevice
        {
            get => _preferThisDevice;
            set => _preferThisDevice = value;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
