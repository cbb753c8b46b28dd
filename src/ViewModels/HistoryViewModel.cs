/*
 * Holds the list of past calls shown in a history view, built from the parent view model's agent,
 * together with one selected entry and a set of outcome filters. The constructor and LoadData each
 * build a new collection from the agent's callHistory. ApplyFilters narrows that list by call
 * outcome, or reloads it in full when no filter is ticked. Setting LocalCallHistory selects its
 * first entry, and SelectedCallHistoryItem moves the IsSelected flag and re-announces
 * TransferName, which looks up the selected call's transfer target in the parent's queue and agent
 * lists. FiltersOpen drives a group of appearance properties that are all re-announced whenever it
 * flips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

using Microsoft.UI;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Services;

namespace ZalsaTor.ViewModels;
public class HistoryViewModel : INotifyPropertyChanged
{
    private readonly MainWindowViewModel _parentViewModel;
    /// <summary>
    /// A separate collection filled from the agent's list, so replacing or filtering it leaves the
    /// agent's callHistory itself unchanged.
    /// </summary>
    private ObservableCollection<CallHistoryItem> _localCallHistory;
    private ObservableCollection<FilterItem> _recentFilters;
    private CallHistoryItem _selectedCallHistoryItem;


    public event PropertyChangedEventHandler? PropertyChanged;
    private bool _filtersOpen;
    public HistoryViewModel(MainWindowViewModel parentViewModel)
    {
        _parentViewModel = parentViewModel;

        // Initialize the ObservableCollection with the same items from Agent.callHistory
        if (ParentViewModel?.Agent?.callHistory != null)
        {
            // Assigns the field directly rather than through LocalCallHistory, so no change event
            // fires and no item is selected during construction.
            _localCallHistory = new ObservableCollection<CallHistoryItem>(ParentViewModel.Agent.callHistory);
        }
        else
        {
            // Initialize with an empty collection if callHistory is null
            _localCallHistory = new ObservableCollection<CallHistoryItem>();
        }

        // Initialize with some default filters
        RecentFilters = new ObservableCollection<FilterItem>
        {
            new FilterItem("Inbound", false),
            new FilterItem("Outbound", false),
            new FilterItem("Connected", false),
            new FilterItem("Issues", false)
        };

    }
    public MainWindowViewModel ParentViewModel => _parentViewModel;
    public ObservableCollection<CallHistoryItem> LocalCallHistory
    {
        get => _localCallHistory;
        set
        {
            if (_localCallHistory != value)
            {
                _localCallHistory = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocalCallHistory)));
                // Selects the first entry of the new list, or null when it is empty, so each
                // reload or filter that replaces the list also resets the selection.
                SelectedCallHistoryItem = _localCallHistory?.FirstOrDefault();
            }
        }
    }
    /// <summary>
    /// The titles in this collection must match the keys of the outcome map in ApplyFilters,
    /// because a selected title with no matching key contributes no outcomes there.
    /// </summary>
    public ObservableCollection<FilterItem> RecentFilters
    {
        get => _recentFilters;
        set
        {
            _recentFilters = value;
        }
    }


    public CallHistoryItem SelectedCallHistoryItem
    {
        get => _selectedCallHistoryItem;
        set
        {
            if (_selectedCallHistoryItem != value)
            {
                // Deselect the currently selected item
                if (_selectedCallHistoryItem != null)
                {
                    // Clearing the old flag before storing the new item keeps IsSelected true on
                    // one item at a time, as long as selection goes through this setter.
                    _selectedCallHistoryItem.IsSelected = false;
                }

                _selectedCallHistoryItem = value;

                // Select the new item
                if (_selectedCallHistoryItem != null)
                {
                    _selectedCallHistoryItem.IsSelected = true;
                }

                // Notify the UI that the property has changed
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCallHistoryItem)));
                // TransferName has no backing field and is computed from the selection, so it is
                // re-announced whenever the selection changes.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TransferName)));
            }
        }
    }
    /// <summary>
    /// Maps the selected call's transferValue to a display name by its first character: "+" marks
    /// an external number, "Q" a queue id and "A" an agent id. A blank value or any other prefix
    /// gives null. For example, "Q12" parses to 12 and returns the name of the queue in AllQueues
    /// whose id is 12, or an empty string when no queue matches.
    /// </summary>
    public string TransferName
    {
        get
        {
            if(string.IsNullOrWhiteSpace(SelectedCallHistoryItem?.callInfo?.transferValue))
            {
                return null;
            }
            // if number starts with +
            if (SelectedCallHistoryItem.callInfo.transferValue.StartsWith("+"))
            {
                // Drops the leading "+" before building the ParsedPhoneNumber, and returns its
                // Local form.
                ParsedPhoneNumber externalNumber = new(SelectedCallHistoryItem.callInfo.transferValue.Substring(1), "External");
                return externalNumber.Local;
            }
            // if number starts with Q
            else if (SelectedCallHistoryItem.callInfo.transferValue.StartsWith("Q"))
            {
                // The text after the prefix must be an integer; otherwise int.Parse throws a
                // FormatException out of the getter. The same rule applies to the agent branch.
                int queueId = int.Parse(SelectedCallHistoryItem.callInfo.transferValue.Substring(1));
                var queue = ParentViewModel.AllQueues.FirstOrDefault(q => q.id == queueId);
                return queue?.name ?? string.Empty;
            }
            // if number starts with A
            else if(SelectedCallHistoryItem.callInfo.transferValue.StartsWith("A"))
            {
                int agentId = int.Parse(SelectedCallHistoryItem.callInfo.transferValue.Substring(1));
                var agent = ParentViewModel.AllAgents.FirstOrDefault(a => a.id == agentId);
                // An empty string here, unlike the null returned for blank or unknown values,
                // means the id was read but no agent matched.
                return agent?.name ?? string.Empty;
            }
            // else value is null
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Replaces the list through the LocalCallHistory setter, so bindings are notified and the
    /// first entry is selected. A null agent or a null history gives an empty list.
    /// </summary>
    public void LoadData()
    {
        if (ParentViewModel?.Agent?.callHistory != null)
        {
            LocalCallHistory = new ObservableCollection<CallHistoryItem>(ParentViewModel.Agent.callHistory);
        }
        else
        {
            // Initialize with an empty collection if callHistory is null
            LocalCallHistory = new ObservableCollection<CallHistoryItem>();
        }
    }
    /// <summary>
    /// Every appearance property below reads _filtersOpen, so each one must be raised here; a new
    /// property of that kind needs its own line.
    /// </summary>
    public bool FiltersOpen
    {
        get => _filtersOpen;
        set
        {
            if (_filtersOpen != value)
            {
                _filtersOpen = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(FiltersOpen)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ForegroundFiltersColor)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BadgeForeground)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BadgeBackground)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(FiltersIcon)));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(BackgroundFiltersColor)));
            }
        }
    }

    /// <summary>
    /// Picks one of two glyph strings depending on whether the filter panel is open.
    /// </summary>
    public string FiltersIcon
    {
        get
        {
            if (!_filtersOpen)
            {
                return "\uEBB3";
            }
            else
            {
                return "\uEBAB";
            }
        }
    }
    /// <summary>
    /// Each read creates a new brush, so a bound control receives a fresh object after every change
    /// event.
    /// </summary>
    public Microsoft.UI.Xaml.Media.Brush BadgeBackground
    {
        get
        {
            if (!_filtersOpen)
            {
                return new SolidColorBrush(ColorHelper.FromArgb(255, 78, 86, 134));
            }
            else
            {
                return new SolidColorBrush(Colors.White);
            }
        }
    }
    public Microsoft.UI.Xaml.Media.Brush BadgeForeground
    {
        get
        {
            if (!_filtersOpen)
            {
                return new SolidColorBrush(Microsoft.UI.Colors.White);
            }
            else
            {
                return new SolidColorBrush(Microsoft.UI.Colors.Black);
            }
        }
    }
    /// <summary>
    /// Returns color names as plain strings, unlike the two Brush properties above; both follow the
    /// same open or closed switch.
    /// </summary>
    public string ForegroundFiltersColor
    {
        get
        {
            if (!_filtersOpen)
            {
                return "White";
            }
            else
            {                
                return "Black";
            }
        }
    }
    public string BackgroundFiltersColor
    {
        get
        {
            if (!_filtersOpen)
            {
                return "#050F1E";
            }
            else
            {
                return "White";
            }
        }
    }
    /// <summary>
    /// Recounted on each read; no PropertyChanged is raised for this property anywhere in the
    /// class.
    /// </summary>
    public int SelectedFiltersCount
    {
        get => RecentFilters.Count(item => item.IsSelected);
    }
    /// <summary>
    /// Combines selected filters with OR, so the allowed outcomes are the union of the outcomes of
    /// every ticked filter. For example, ticking Inbound and Issues allows answered, noPickup,
    /// callerCleared, transferred, failed and callbackNotAnswered, which drops an outboundAnswered
    /// call. The filter reads the agent's full callHistory rather than the current
    /// LocalCallHistory, so repeated calls do not narrow each other.
    /// </summary>
    public void ApplyFilters()
    {
        // Get selected filters
        List<string> selectedFilters = RecentFilters
            .Where(item => item.IsSelected)
            .Select(item => item.Title)
            .ToList();

        // If no filters are selected, show all calls
        if (selectedFilters.Count == 0)
        {
            // With no filter selected, the list is the agent's whole history, empty when the agent
            // or its history is null.
            LoadData();
            return;
        }

        // Define the mapping between filter names and allowed callOutcomes
        var filterCallOutcomeMap = new Dictionary<string, List<CallOutcome>>
        {
            ["Inbound"] = new()
            {
                CallOutcome.answered,
                CallOutcome.noPickup,
                CallOutcome.callerCleared,
                CallOutcome.transferred
            },
            ["Outbound"] = new()
            {
                CallOutcome.outboundAnswered,
                CallOutcome.outboundNotAnswered,
                CallOutcome.callbackNotAnswered,
                CallOutcome.transferred
            },
            ["Connected"] = new()
            {
                CallOutcome.answered,
                CallOutcome.outboundAnswered,
                CallOutcome.transferred
            },
            ["Issues"] = new()
            {
                CallOutcome.failed,
                CallOutcome.noPickup,
                CallOutcome.callerCleared,
                CallOutcome.callbackNotAnswered
            }
        };

        // Combine all allowed callOutcomes based on selected filters
        HashSet<CallOutcome> allowedCallOutcomes = selectedFilters
            .Where(filter => filterCallOutcomeMap.ContainsKey(filter))
            .SelectMany(filter => filterCallOutcomeMap[filter])
            .ToHashSet();

        // Filter the callHistory collection based on allowedCallOutcomes
        List<CallHistoryItem> filteredCallHistory = ParentViewModel.Agent.callHistory
            .Where(item => allowedCallOutcomes.Contains(item.outcome))
            .ToList();

        // Update the LocalCallHistory with the filtered results
        LocalCallHistory = new ObservableCollection<CallHistoryItem>(filteredCallHistory);
    }

}
