/*
 * Holds four string lists for a patient journal: alerts, reminders, allergies and referrals. Each
 * list is an ObservableCollection, so bound lists update when items change. Each setter raises
 * PropertyChanged when a different instance is assigned. Getters never return null, because fields
 * start as empty collections and setters replace null with a fresh empty one.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Patient journal details shown in the call detail panel.
    /// </summary>
    public class PatientJournal : INotifyPropertyChanged
    {
        private ObservableCollection<string> _alerts = new();
        private ObservableCollection<string> _reminders = new();
        private ObservableCollection<string> _allergies = new();
        private ObservableCollection<string> _referrals = new();

        public ObservableCollection<string> Alerts
        {
            get => _alerts;
            set
            {
                // This is a reference comparison. Assigning the current instance is a no-op;
                // assigning null while a list is held passes the check, stores a new empty
                // collection and still raises the event.
                if (_alerts != value)
                {
                    _alerts = value ?? new ObservableCollection<string>();
                    OnPropertyChanged(nameof(Alerts));
                }
            }
        }

        public ObservableCollection<string> Reminders
        {
            get => _reminders;
            set
            {
                if (_reminders != value)
                {
                    _reminders = value ?? new ObservableCollection<string>();
                    OnPropertyChanged(nameof(Reminders));
                }
            }
        }

        public ObservableCollection<string> Allergies
        {
            get => _allergies;
            set
            {
                if (_allergies != value)
                {
                    _allergies = value ?? new ObservableCollection<string>();
                    OnPropertyChanged(nameof(Allergies));
                }
            }
        }

        public ObservableCollection<string> Referrals
        {
            get => _referrals;
            set
            {
                if (_referrals != value)
                {
                    _referrals = value ?? new ObservableCollection<string>();
                    OnPropertyChanged(nameof(Referrals));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for whichever list property was replaced.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
