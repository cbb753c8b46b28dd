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
namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
}
