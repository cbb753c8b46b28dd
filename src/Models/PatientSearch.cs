/*
 * Carries one patient search result for display, with change notification only on the name parts
 * and the loading flag. DBID, Title, DateOfBirth, Status and PhoneNumber are plain storage, so
 * bound views are not told when they change. FullName joins FirstNames and FamilyName with a
 * space; null parts count as empty, so a result with no names shows a single space.
 */
using System.ComponentModel;

namespace ZalsaTor.Models
{
    public class PatientSearch : INotifyPropertyChanged
    {
        private string? _dBID;
        private string? _title;
        private string? _dateOfBirth;
        private string? _status;
        private string? _phoneNumber;
        private string? _firstNames;
        private string? _familyName;
        private bool _isLoadingPatient;

        public PatientSearch() { }

        public string? DBID
        {
            get => _dBID;
            set => _dBID = value;
        }

        public string? Title
        {
            get => _title;
            set => _title = value;
        }

        public string? DateOfBirth
        {
            get => _dateOfBirth;
            set => _dateOfBirth = value;
        }

        public string? Status
        {
            get => _status;
            set => _status = value;
        }

        /// <summary>
        /// The number the patient was matched with.
        /// </summary>
        public string? PhoneNumber
        {
            get => _phoneNumber;
            set => _phoneNumber = value;
        }

        public string? FullName => FirstNames + " " + FamilyName;

        public string? FirstNames
        {
            get => _firstNames;
            set 
            { 
                // The equality check stops a repeated assignment from raising events. FullName is
                // announced too, because it is computed from this value.
                if (_firstNames != value) 
                { 
                    _firstNames = value; 
                    OnPropertyChanged(nameof(FirstNames)); 
                    OnPropertyChanged(nameof(FullName));
                } 
            }
        }

        public string? FamilyName
        {
            get => _familyName;
            set 
            { 
                if (_familyName != value) 
                { 
                    _familyName = value; 
                    OnPropertyChanged(nameof(FamilyName)); 
                    OnPropertyChanged(nameof(FullName));
                } 
            }
        }

        public bool IsLoadingPatient
        {
            get => _isLoadingPatient;
            // Raises only on a real change, so setting the same flag twice gives one notification.
            set { if (_isLoadingPatient != value) { _isLoadingPatient = value; OnPropertyChanged(nameof(IsLoadingPatient)); } }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
