using ZalsaTor.Models;
using ZalsaTor.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ZalsaTor.Views;

public sealed partial class SearchPage : Page
{
    /// <summary>
    /// Tracks whether the grow request was already sent, so repeated adds while results are shown
    /// resize the window only once.
    /// </summary>
    private bool isPatientListExpanded;
    private bool isPatientListExpandedInCall;
    private readonly MainWindowViewModel mainViewModel;
    private readonly SearchViewModel viewModel;

    public SearchPage(MainWindowViewModel mainViewModel)
    {
        InitializeComponent();

        this.mainViewModel = mainViewModel ?? throw new ArgumentNullException(nameof(mainViewModel));
        viewModel = this.MainViewModel.SearchViewModel;

        if (this.Content is FrameworkElement fe)
        {
            fe.DataContext = this.ViewModel;
        }

        this.MainViewModel.PropertyChanged += MainViewModel_PropertyChanged;
        this.ViewModel.IsLoadingChanged += ViewModel_IsLoadingChanged;

        SubscribePatientsCollection();

        Loaded += SearchPage_Loaded;
        Unloaded += SearchPage_Unloaded;
    }

    public MainWindowViewModel MainViewModel => mainViewModel;
    public SearchViewModel ViewModel => viewModel;

    private async void MainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only Call changes drive a refresh; other main view model properties are
        // ignored.
        if (e.PropertyName == nameof(this.MainViewModel.Call))
        {
            // Lets the bindings on SearchSectionVisibility re-evaluate, since that property depends
            // on state held by the main view model.
            this.ViewModel.OnPropertyChanged(nameof(ZalsaTor.ViewModels.SearchViewModel.SearchSectionVisibility));

            if (this.MainViewModel.Call != null)
            {
                // clear patient list and add it again so some sort of animation can be shown
                if (this.ViewModel.Patients.Count != 0)
                {
                    this.ViewModel.Patients.Clear();
                }
                // add a delay so the patients are searched after in-call search page is loaded
                await Task.Delay(1000);
                // Call is checked again after the delay because the call may have ended during
                // that second; without it Cli would be read from a null Call.
                if (this.MainViewModel.Call != null)
                {
                    // The returned task is not awaited, so a failure in this search is not
                    // observed here.
                    this.ViewModel.SearchByNumber(this.MainViewModel.Call.Cli.Local);
                }
            }
            else
            {
                this.ViewModel.Patients.Clear();
            }
        }
    }

    private void SubscribePatientsCollection()
    {
        if (this.ViewModel.Patients is INotifyCollectionChanged patients)
        {
            patients.CollectionChanged += this.Patients_CollectionChanged;
        }
    }

    private void UnsubscribePatientsCollection()
    {
        if (this.ViewModel.Patients is INotifyCollectionChanged patients)
        {
            patients.CollectionChanged -= this.Patients_CollectionChanged;
        }
    }

    private void Patients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (this.ViewModel.Patients.Count == 0)
        {
            //Atualiza o tamanho da janela para exibição padrão de de-chamada
            // A clear of a list that never grew the window leaves it as it is.
            if (this.isPatientListExpanded)
            {
                if (this.isPatientListExpandedInCall)
                {
                    // Shrink amounts mirror the grow amounts below (204 in a call, 160 outside one),
                    // so an expand followed by a clear returns the window to its starting size,
                    // even if a call started or ended in between.
                    this.MainViewModel.RaisePageUpdateSizeRequested(-204);
                } else
                {
                    this.MainViewModel.RaisePageUpdateSizeRequested(-160);
                }
            }

            this.isPatientListExpanded = false;
        }
        else
        {
            // Every add after the first lands here and returns, so only the first add after an
            // empty list triggers a resize.
            if (this.isPatientListExpanded)
            {
                return;
            }

            //Atualiza o tamanho da janela para exibição de pesquisa de pacientes
            if (this.MainViewModel.Call != null)
            {
                this.MainViewModel.RaisePageUpdateSizeRequested(204);
            } else
            {
                this.MainViewModel.RaisePageUpdateSizeRequested(160);
            }

           
            this.isPatientListExpanded = true;
            this.isPatientListExpandedInCall = this.MainViewModel.Call != null;
        }
    }
    private async void SearchButton_Click(object sender, RoutedEventArgs e)
    {
        await this.ViewModel.Search();
    }

    private async void SelectPatientButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.DataContext is PatientSearch patient)
        {
            await this.ViewModel.SelectPatient(patient);
        }
    }

    private void SearchTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            // Reuses the click handler so Enter and the button run the same search path.
            this.SearchButton_Click(sender, e);
        }
    }

    private async void SearchPage_Loaded(object sender, RoutedEventArgs e)
    {
        // Skips the search when results already exist, so returning to the page during a call
        // keeps the earlier list instead of searching again.
        if (this.MainViewModel.Call?.Cli != null && this.ViewModel.Patients.Count == 0)
        {
            //ao efetuar uma chamada, viewmodel da search page ja inicializa na página, pois o evento de loaded não ocorre
            await Task.Delay(1000);
            if (this.MainViewModel.Call != null)
            {
                await this.ViewModel.SearchByNumber(this.MainViewModel.Call.Cli.Local);
            }
        }
    }

    private void ViewModel_IsLoadingChanged(object sender, bool isLoading)
    {
        /*
         * Mostra / oculta a mensagem de que nenhum paciente foi encontrado, quando 
         * buscar pacientes.
         */
        this.DispatcherQueue.TryEnqueue(() =>
        {
            if (isLoading)
            {
                this.noPatientsFoundTextBlock.Visibility = Visibility.Collapsed;
            } else if (this.ViewModel.Patients.Count < 1)
            {
                this.noPatientsFoundTextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                this.noPatientsFoundTextBlock.Visibility = Visibility.Collapsed;
            }
        });
    }

    //Limpa os dados da Viewmodel ao fechar a janela da consulta
    private void SearchPage_Unloaded(object sender, RoutedEventArgs e)
    {
        // necessário efetuar limpeza de dados se não estiver em chamada
        if (this.MainViewModel.Call == null)
        {
            // Inside a call the search data is kept so the results survive the page being closed
            // and shown again.
            this.MainViewModel.ClearSearchViewModel();
        }

        // Handlers are removed because the view models outlive the page and would otherwise keep
        // it alive and keep resizing the window.
        this.ViewModel.IsLoadingChanged -= this.ViewModel_IsLoadingChanged;
        this.MainViewModel.PropertyChanged -= this.MainViewModel_PropertyChanged;
        this.UnsubscribePatientsCollection();
    }
}
