/*
 * Holds one patient's details for data binding and raises PropertyChanged when a bindable property
 * gets a different value. FullName is computed from FirstNames and LastName, so both of those
 * setters also announce FullName. Id and SmsDraft are plain storage and raise no notification, so
 * bound views do not refresh when they change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ZalsaTor.Models.Data;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Collections.ObjectModel;


namespace ZalsaTor.Models
{
    public class PatientModel : INotifyPropertyChanged
    {
        private ObservableCollection<Appointment>? _appointments;
        private string? _id;
        private string? _dateOfBirth;
        private string? _firstNames;
        private string? _lastName;
        private Address? _address;
        private List<PhoneNumber>? _phoneNumbers;
        private PatientJournal? _journal;
        private SmsDraftState? _smsDraft;

        public PatientModel()
        {
        }

        public ObservableCollection<Appointment>? Appointments
        {
            get => _appointments;
            // Only replacing the collection raises a notification here. Items added to or removed
            // from it are reported by the ObservableCollection's own CollectionChanged event.
            set { if (_appointments != value) { _appointments = value; OnPropertyChanged(nameof(Appointments)); } }
        }

        public string? Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Null name parts format as empty text, so a patient with no names gives a single space
        /// rather than null.
        /// </summary>
        public string? FullName => $"{FirstNames} {LastName}";

        public string? DateOfBirth
        {
            get => _dateOfBirth;
            set { if (_dateOfBirth != value) { _dateOfBirth = value; OnPropertyChanged(nameof(DateOfBirth)); } }
        }

        public string? FirstNames
        {
            get => _firstNames;
            set { if (_firstNames != value) { _firstNames = value; OnPropertyChanged(nameof(FirstNames)); OnPropertyChanged(nameof(FullName)); } }
        }

        public string? LastName
        {
            get => _lastName;
            set { if (_lastName != value) { _lastName = value; OnPropertyChanged(nameof(LastName)); OnPropertyChanged(nameof(FullName)); } }
        }

        public Address? Address
        {
            get => _address;
            set { if (_address != value) { _address = value; OnPropertyChanged(nameof(Address)); } }
        }

        public List<PhoneNumber>? PhoneNumbers
        {
            get => _phoneNumbers;
            // Assigning a new list notifies, but editing the current list in place does not, since
            // List raises no change events.
            set { if (_phoneNumbers != value) { _phoneNumbers = value; OnPropertyChanged(nameof(PhoneNumbers)); } }
        }

        public PatientJournal? Journal
        {
            get => _journal;
            set { if (_journal != value) { _journal = value; OnPropertyChanged(nameof(Journal)); } }
        }

        public SmsDraftState? SmsDraft
        {
            get => _smsDraft;
            set => _smsDraft = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. The arguments carry only the property name, so
        /// listeners must read the new value back from this object.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
