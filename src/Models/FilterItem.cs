/*
 * A title and a selection flag intended for data binding. Each setter raises PropertyChanged only
 * when the value actually differs, so assigning the same value again notifies nothing.
 */
using System.ComponentModel;
using Microsoft.UI.Composition;

namespace ZalsaTor.Models;

// Model Class
public class FilterItem : INotifyPropertyChanged
{
    private string _title;
    private bool _isSelected;
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Assigns through the setters, but no handler can be attached before the object exists, so
    /// construction raises no notifications.
    /// </summary>
    public FilterItem(string title, bool isSelected = false)
    {
        Title = title;
        IsSelected = isSelected;
    }

    public string Title
    {
        get => _title;
        set
        {
            if (_title != value)
            {
                _title = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
            }
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
