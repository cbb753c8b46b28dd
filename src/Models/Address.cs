/*
 * Holds the parts of a postal address as six string properties and tells bound views when one
 * changes, through INotifyPropertyChanged. Each setter compares the new value with the stored one
 * and calls OnPropertyChanged with its own name only on a real change, so assigning the same
 * string twice raises no event.
 */
using System.ComponentModel;

namespace ZalsaTor.Models
{
    public class Address : INotifyPropertyChanged
    {
    private string _houseNameFlat;
    public string HouseNameFlat
    {
        get => _houseNameFlat;
        set
        {
            // String inequality compares contents, so setting another "A" over "A" raises nothing,
            // while going from null to an empty string does count as a change.
            if (_houseNameFlat != value)
            {
                _houseNameFlat = value;
                OnPropertyChanged(nameof(HouseNameFlat));
            }
        }
    }

    private string _street;
    public string Street
    {
        get => _street;
        set
        {
            if (_street != value)
            {
                _street = value;
                OnPropertyChanged(nameof(Street));
            }
        }
    }

    private string _town;
    public string Town
    {
        get => _town;
        set
        {
            if (_town != value)
            {
                _town = value;
                OnPropertyChanged(nameof(Town));
            }
        }
    }

    private string _postCode;
    public string PostCode
    {
        get => _postCode;
        set
        {
            if (_postCode != value)
            {
                _postCode = value;
                OnPropertyChanged(nameof(PostCode));
            }
        }
    }

    private string _village;
    public string Village
    {
        get => _village;
        set
        {
            if (_village != value)
            {
                _village = value;
                OnPropertyChanged(nameof(Village));
            }
        }
    }

    private string _county;
    public string County
    {
        get => _county;
        set
        {
            if (_county != value)
            {
                _county = value;
                OnPropertyChanged(nameof(County));
            }
        }
    }

    
       public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed; with no handler attached the
        /// call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
