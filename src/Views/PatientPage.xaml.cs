/*
 * Code-behind for a page that shows one patient, using the PatientViewModel owned by
 * MainWindowViewModel. The constructor binds the page's root content to that view model and
 * subscribes to events from both view models and from the page itself. When the page loads, it
 * either fetches the patient or restores a saved SMS draft. Button handlers pass reloads, SMS
 * actions and calls to the view model, and the appointment button builds a details dialog in code.
 * On unload the page saves the SMS draft, disposes the view model, removes its view-model
 * subscriptions and clears the patient view model and error on the main view model.
 */
using ZalsaTor.Models;
using ZalsaTor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Newtonsoft.Json;
using System;

namespace ZalsaTor.Views
{
    public sealed partial class PatientPage : Page
    {
        public PatientPage(MainWindowViewModel mainViewModel)
        {
            InitializeComponent(); 
            // A null argument throws here, before any subscription is made, because every handler
            // dereferences MainViewModel.
            MainViewModel = mainViewModel ?? throw new ArgumentNullException(nameof(mainViewModel));
            // The page keeps this one instance for its whole lifetime; OnUnloaded disposes it.
            ViewModel = MainViewModel.PatientViewModel;

            // Bindings in the XAML get their view model from here only when the root content is a
            // FrameworkElement.
            if (Content is FrameworkElement view)
            {
                view.DataContext = ViewModel;
            }
            // The two view-model subscriptions are removed in OnUnloaded; the Loaded and Unloaded
            // handlers stay attached to the page.
            MainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
            ViewModel.IsLoadingChanged += OnIsLoadingChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnMainViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A new search or a reported GARRADEX error ends the current load. Clearing the error to
            // null does not change IsLoading.
            if (e.PropertyName == nameof(MainViewModel.SearchText))
            {
                ViewModel.IsLoading = false;
            }

            if (e.PropertyName == nameof(MainViewModel.ErrorMessageGARRADEX) && MainViewModel.ErrorMessageGARRADEX != null)
            {
                ViewModel.IsLoading = false;
            }
        }

        public MainWindowViewModel MainViewModel { get; }
        public PatientViewModel ViewModel { get; }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A null Patient means nothing has been fetched yet. Otherwise the existing patient is
            // kept and only its saved SMS draft is restored.
            if (MainViewModel.Patient == null)
            {
                await ViewModel.LoadGARRADEXPatientAsync();
            }
            else
            {
                // The restore is queued on the dispatcher, so it runs after this handler returns
                // instead of inside it.
                DispatcherQueue.TryEnqueue(RestoreSmsDraft);
            }
        }

        private async void OnReloadPatient(object sender, RoutedEventArgs e)
        {
            // The segment is read only after the patient load finishes, so it reloads whichever of
            // appointments or journal is active at that moment. Other segments reload nothing
            // extra.
            await ViewModel.LoadGARRADEXPatientAsync();

            if (ViewModel.ActiveSegment == PatientSegment.Appointments)
            {
                await ViewModel.LoadAppointments();
            }

            if (ViewModel.ActiveSegment == PatientSegment.Journal)
            {
                await ViewModel.LoadJournal();
            }
        }

        /// <summary>
        /// These click handlers await the view model call; because they are async void, the click
        /// returns to the UI at the first await.
        /// </summary>
        private async void OnResetSms(object sender, RoutedEventArgs e)
        {
            await ViewModel.ResetSMS();
        }
        private async void OnSendSms(object sender, RoutedEventArgs e)
        {
            await ViewModel.SendSms();
        }

        private async void OnCallPatient(object sender, RoutedEventArgs e)
        {
            await ViewModel.MakeCall();
        }

        private void OnIsLoadingChanged(object sender, bool isLoading)
        {
            // The update is queued on this page's DispatcherQueue, so it runs on the UI thread
            // whatever thread raised the event. isLoading true gives Collapsed, and false gives
            // Visible.
            DispatcherQueue.TryEnqueue(() =>
            {
                MainViewModel.PatientLoadingVisibility = !isLoading ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private async void OnOpenAppointmentDetails(object sender, RoutedEventArgs e)
        {
            // Only a Button whose DataContext is an Appointment opens the dialog; any other click
            // does nothing.
            if (sender is not Button button || button.DataContext is not Services.GARRADEXCommunicationsBase.Appointment appointment)
            {
                return;
            }

            // A null session name or date shows as empty text. A reason or notes that is null,
            // empty or only whitespace, such as "  ", shows "Not provided".
            var sessionName = appointment.SessionName ?? string.Empty;
            var date = appointment.Date ?? string.Empty;
            var reason = string.IsNullOrWhiteSpace(appointment.Reason) ? "Not provided" : appointment.Reason;
            var notes = string.IsNullOrWhiteSpace(appointment.Notes) ? "Not provided" : appointment.Notes;

            var dateText = new TextBlock
            {
                Text = date,
                FontSize = 16,
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The date sits right-aligned in the Auto-width column 1, while the session name fills
            // the star-width column 0.
            Grid.SetColumn(dateText, 1);

            var detailsHeader = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Margin = new Thickness(0, 0, 0, 12),
                Children =
                {
                    new TextBlock
                    {
                        Text = sessionName,
                        FontSize = 16,
                        FontWeight = Microsoft.UI.Text.FontWeights.Normal,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    dateText
                }
            };

            // The ScrollViewer caps the body at 300 pixels high, so long reason or notes text
            // scrolls inside the border.
            var detailsBorder = new Border
            {
                BorderBrush = new SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 147, 152, 179)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(10),
                Child = new ScrollViewer
                {
                    MaxHeight = 300,
                    Content = new StackPanel
                    {
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "Reason",
                                FontSize = 16,
                                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                                Margin = new Thickness(0, 0, 0, 4)
                            },
                            new TextBlock
                            {
                                Text = reason,
                                FontSize = 16,
                                TextWrapping = TextWrapping.Wrap,
                                Margin = new Thickness(0, 0, 0, 12)
                            },
                            new TextBlock
                            {
                                Text = "User notes",
                                FontSize = 16,
                                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                                Margin = new Thickness(0, 0, 0, 4)
                            },
                            new TextBlock
                            {
                                Text = notes,
                                TextWrapping = TextWrapping.Wrap,
                                FontSize = 16
                            }
                        }
                    }
                }
            };
            // Row 1 places the bordered body below the header in row 0.
            Grid.SetRow(detailsBorder, 1);

            var dialogContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Width = 420,
                Children =
                {
                    detailsHeader,
                    detailsBorder
                }
            };

            // A WinUI 3 ContentDialog needs a XamlRoot to show, so it borrows this page's root.
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                PrimaryButtonText = "OK",
                DefaultButton = ContentDialogButton.Primary,
                Content = dialogContent
            };

            // The result is discarded because OK is the only button.
            _ = await dialog.ShowAsync();
        }

        private void RestoreSmsDraft()
        {
            ViewModel.RestoreSmsDraftFromPatient();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The draft is saved before Dispose so the view model is still usable while it writes
            // the draft back to the patient.
            ViewModel.BackupSmsDraftToPatient();
            ViewModel.Dispose();
            ViewModel.IsLoadingChanged -= OnIsLoadingChanged;
            MainViewModel.PropertyChanged -= OnMainViewModelPropertyChanged;
            MainViewModel.ClearPatientViewModel();
            // Clearing the error means the next visit does not start with the old GARRADEX error.
            MainViewModel.ErrorMessageGARRADEX = null;
        }
    }
}
