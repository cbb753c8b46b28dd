using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ZalsaTor.Models.Data;
using ZalsaTor.Enums;
using Microsoft.Extensions.DependencyInjection;

using System.Runtime.InteropServices.JavaScript;
using ZalsaTor.Models;
using ZalsaTor.Models.Responses;
using ZalsaTor.Interfaces;
using ZalsaTor.Services.ConnectionStatus;
using PhoneNumbers;
using ZalsaTor.Services;
using Microsoft.UI.Xaml;
namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
    private Visibility _patientLoadingVisibility;

    /// <summary>
    /// The text of the current patient search.
    /// </summary>
    public string? SearchText => SearchViewModel?.SearchNumber;

    /// <summary>
    /// The patient record is shown while the patient page is not loading it.
    /// </summary>
    public Visibility PatientLoadingVisibility
    {
        get => _patientLoadingVisibility;
        set => SetProperty(ref _patientLoadingVisibility, value, nameof(PatientLoadingVisibility));
    }
}
