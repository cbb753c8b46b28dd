/*
 * Backs a patient search screen: a search entry is looked up in the GP record system through the
 * comms service, and the matches are listed in Patients. Choosing a match makes it the current
 * patient there, loads its details and opens the patient page on the parent view model. Search
 * sets IsLoading and SearchByNumber clears it on both success and failure. Errors from any step
 * are shown through the parent's ErrorMessageGARRADEX, which each new search clears first.
 */
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace ZalsaTor.ViewModels;

public class SearchViewModel : INotifyPropertyChanged
{
    private static readonly NLog.ILogger _logger = Logger.GenLogger;
    /// <summary>
    /// Every record-system call goes through this service. The constructor rejects a null one.
    /// </summary>
    private readonly INHSComms _garradexComms;
    private readonly ObservableCollection<PatientSearch> _patients = [];
    /// <summary>
    /// Receives error messages, the loaded patient and page navigation, and supplies Call for
    /// SearchSectionVisibility.
    /// </summary>
    private readonly MainWindowViewModel _parentViewModel;
    public MainWindowViewModel ParentViewModel => _parentViewModel;

    /// <summary>
    /// Shown when the GP system fails a patient step and gives no explanation of its own.
    /// </summary>
    private const string RecordsChangedMessage = "GARRADEX records were likely changed by another user while you were using ZalsaTor. It is recommended to close the program and reopen it to ensure you always have updated records.";

    public SearchViewModel(INHSComms garradexComms, MainWindowViewModel parentViewModel)
    {
        _garradexComms = garradexComms ?? throw new ArgumentNullException(nameof(garradexComms));
        _parentViewModel = parentViewModel;

        // Subscribe to the collection changed event
        Patients.CollectionChanged += (_, _) => OnPropertyChanged(nameof(PatientResultsVisibility));
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            // Events are raised only on a real change, so setting the same value again fires
            // neither IsLoadingChanged nor PropertyChanged.
            if (_isLoading != value)
            {
                _isLoading = value;
                // IsLoadingChanged fires before the PropertyChanged notifications for IsLoading
                // and IsNotLoading.
                NotifyIsLoadingChanged();
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsNotLoading));
            }
        }
    }
    /// <summary>
    /// This has no field of its own. Its change notification is raised by the IsLoading setter.
    /// </summary>
    public bool IsNotLoading => !IsLoading;
    public event EventHandler<bool>? IsLoadingChanged;

    private void NotifyIsLoadingChanged()
    {
        IsLoadingChanged?.Invoke(this, _isLoading);
    }
    public ObservableCollection<PatientSearch> Patients => _patients;
    /// <summary>
    /// Depends on the parent's Call, and no PropertyChanged is raised for it in this class.
    /// </summary>
    public Visibility SearchSectionVisibility => ParentViewModel.Call is null ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Kept current by the CollectionChanged subscription in the constructor. For example, clearing
    /// three results raises a change and this becomes Collapsed.
    /// </summary>
    public Visibility PatientResultsVisibility => Patients.Count > 0 ? Visibility.Visible : Visibility.Collapsed;


    /// <summary>
    /// Runs three calls in a fixed order: swap, read back the current id, then load the
    /// demographics. Any failure stops the chain, clears the patient's loading flag and shows the
    /// system's own explanation or the fallback message.
    /// </summary>
    public async Task SelectPatient(PatientSearch patient)
    {
        patient.IsLoadingPatient = true;
        // IsLoadingPatient is already set, so the row shows as loading during this pause.
        await Task.Delay(1000);
        var swapResult = await _garradexComms.SwapPatientAsync(patient.DBID);
        // The description is logged whether or not the call succeeded.
        Logger.StoreLog(swapResult.errorDescriptionFromGARRADEX, Services.LoggingEventFrom.GARRADEX);
        if (!swapResult.success)
        {
            _parentViewModel.ErrorMessageGARRADEX = swapResult.extraExplanationForUser ?? RecordsChangedMessage;
            patient.IsLoadingPatient = false;
            return;
        }

        // Demographics are fetched for the id the system reports as current, not for patient.DBID
        // directly.
        var currentPatientIDResult = await _garradexComms.GetCurrentPatientIDAsync();
        Logger.StoreLog(currentPatientIDResult.errorDescriptionFromGARRADEX, Services.LoggingEventFrom.GARRADEX);
        if (!currentPatientIDResult.success)
        {
            patient.IsLoadingPatient = false;
            _parentViewModel.ErrorMessageGARRADEX = currentPatientIDResult.extraExplanationForUser ?? RecordsChangedMessage;
            return;
        }

        // An id of "0" from the system means no patient is selected, even though the call
        // succeeded.
        if (currentPatientIDResult.garradexData.currentPatientId == "0")
        {
            patient.IsLoadingPatient = false;
            _parentViewModel.ErrorMessageGARRADEX = "GARRADEX records using the record have currently indicated that they don't have a patient selected, either close records or log out from the system and try again.";
            return;
        }

        var result = await _garradexComms.GetPatientDemographicAsync(currentPatientIDResult.garradexData.currentPatientId);
        Logger.StoreLog(result.errorDescriptionFromGARRADEX, Services.LoggingEventFrom.GARRADEX);
        if (!result.success)
        {
            patient.IsLoadingPatient = false;
            _parentViewModel.ErrorMessageGARRADEX = result.extraExplanationForUser ?? RecordsChangedMessage;
            return;
        }

        var patientRecord = result.garradexData.patientRecord;

        // Names, date of birth and every address part are copied across from the demographic
        // record.
        var loadedPatient = new PatientModel
        {
            Id = patientRecord.DBID,
            DateOfBirth = patientRecord.DateOfBirth,
            FirstNames = patientRecord.FirstNames,
            LastName = patientRecord.FamilyName,
            Address = new Address
            {
                HouseNameFlat = patientRecord.Address.HouseNameFlat,
                Street = patientRecord.Address.Street,
                Town = patientRecord.Address.Town,
                Village = patientRecord.Address.Village,
                County = patientRecord.Address.County,
                PostCode = patientRecord.Address.PostCode
            },
        };

        // Numbers are added in a fixed order: alternate, home, mobile, work. Null, empty or
        // whitespace-only entries are skipped. With only Mobile and WorkTelephone filled, the list
        // holds two entries labelled "Mobile" and "Work".
        var phoneNumbersList = new List<PhoneNumber>();
        if (!string.IsNullOrWhiteSpace(patientRecord.AlternateTelephone))
        {
            phoneNumbersList.Add(new()
            {
                Label = "Alternate Telephone",
                Number = new(patientRecord.AlternateTelephone, PhoneNumber.UK_Alpha2)
            });
        }
        if (!string.IsNullOrWhiteSpace(patientRecord.HomeTelephone))
        {
            phoneNumbersList.Add(new()
            {
                Label = "Home Telephone",
                Number = new(patientRecord.HomeTelephone, PhoneNumber.UK_Alpha2),
            });
        }
        if (!string.IsNullOrWhiteSpace(patientRecord.Mobile))
        {
            phoneNumbersList.Add(new()
            {
                Label = "Mobile",
                Number = new(patientRecord.Mobile, PhoneNumber.UK_Alpha2),
            });
        }
        if (!string.IsNullOrWhiteSpace(patientRecord.WorkTelephone))
        {
            phoneNumbersList.Add(new()
            {
                Label = "Work",
                Number = new(patientRecord.WorkTelephone, PhoneNumber.UK_Alpha2),
            });
        }
        // The patient is assigned to the parent before navigation, so the patient page opens with
        // the loaded record in place.
        patient.IsLoadingPatient = false;
        loadedPatient.PhoneNumbers = phoneNumbersList;
        _parentViewModel.Patient = loadedPatient;
        _parentViewModel.NavigateToPage(PageType.Patient);
    }
    /// <summary>
    /// A null SearchNumber does nothing. A phone number is searched in its local form, any other
    /// entry (a name) as typed.
    /// </summary>
    public async Task Search()
    {
        // An empty or blank string is not null, so it still goes on to a search.
        if (SearchNumber is not null)
        {
            // This flag is cleared by SearchByNumber on both its success and its failure paths.
            IsLoading = true;

            // Old results are removed before the pause, so stale matches disappear at once and the
            // results section collapses.
            if (Patients.Count > 0)
                Patients.Clear();

            await Task.Delay(1000);

            // The entry is parsed as a UK number. If it is not a valid number, the raw text is
            // sent unchanged, so a name reaches the same lookup.
            var parsedNumber = new ParsedPhoneNumber(SearchNumber, PhoneNumber.UK_Alpha2);
            if (!parsedNumber.IsValid)
                await SearchByNumber(SearchNumber);
            else
                await SearchByNumber(parsedNumber.Local);
        }
    }

    private string? _searchNumber;
    public string? SearchNumber
    {
        get => _searchNumber;
        set
        {
            // The same change-only rule as IsLoading applies here.
            if (_searchNumber != value)
            {
                _searchNumber = value;
                OnPropertyChanged(nameof(SearchNumber));
            }
        }
    }
    /// <summary>
    /// Clears any earlier GARRADEX error first, so only the outcome of this search is shown. Matches are
    /// appended to Patients, and no list from the record system leaves the results empty.
    /// </summary>
    public async Task SearchByNumber(string Number)
    {
        // Clear the error message
        ParentViewModel.ErrorMessageGARRADEX = null;
        // The searched number is logged as a user action, separately from the GARRADEX response logged
        // below.
        Logger.StoreLog($"Search agent requested a patient match with:{Number}", Services.LoggingEventFrom.USER);
        // A single lookup serves both number and name searches.
        var result = await _garradexComms.GetMatchedPatientsAsync(Number);

        // Log the error
        Logger.StoreLog(result.errorDescriptionFromGARRADEX, Services.LoggingEventFrom.GARRADEX);

        if (result.success)
        {
            // A successful reply with no list still clears IsLoading and leaves Patients empty.
            if (result.garradexData.patientSearch is not null)
            {
                foreach (var patient in result.garradexData.patientSearch)
                {
                    // Each match is stamped with the searched text as its PhoneNumber, so for a
                    // name search this field holds the name. Status is stored as text.
                    Patients.Add(new()
                    {
                        DBID = patient.DBID,
                        Title = patient.Title,
                        FirstNames = patient.FirstNames,
                        FamilyName = patient.FamilyName,
                        DateOfBirth = patient.DateOfBirth,
                        Status = patient.Status.ToString(),
                        PhoneNumber = Number,
                    });
                }
            }

            IsLoading = false;
        }
        else
        {
            IsLoading = false;
            // IsLoading is cleared before the error is shown, so the loading state ends even on
            // failure.
            ParentViewModel.ErrorMessageGARRADEX = result.extraExplanationForUser ?? RecordsChangedMessage;
        }

    }


    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Public so that the collection handler and outside code can raise notifications for derived
    /// properties such as PatientResultsVisibility.
    /// </summary>
    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new(propertyName));
    }
}
