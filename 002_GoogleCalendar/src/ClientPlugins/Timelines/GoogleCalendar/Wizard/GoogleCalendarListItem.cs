/*
 * Holds one calendar row for a wizard checklist: check state, identifier, title, colour and
 * description, each a property that raises PropertyChanged so a bound view refreshes. Every setter
 * returns early when the value is unchanged, so assigning the same value raises no event.
 */
using System.ComponentModel;
using System.Windows.Media;

#pragma warning disable CS8618 // Non-nullable field/property must contain a non-null value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public class GoogleCalendarListItem : INotifyPropertyChanged
{
    private bool isChecked;
    private string id;
    private string summary;
    private SolidColorBrush backgroundColor;
    private string description;

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (isChecked == value)
                return;
            isChecked = value;
            // The property name comes from StringLookup, so a key missing from its table throws
            // here before any notification is sent.
            OnPropertyChanged(StringLookup.GetString(33244));
        }
    }

    public string Id
    {
        get => id;
        set
        {
            // Strings compare by value, so an equal but distinct string instance counts as
            // unchanged.
            if (id == value)
                return;
            id = value;
            OnPropertyChanged(StringLookup.GetString(33582));
        }
    }

    public string Summary
    {
        get => summary;
        set
        {
            if (summary == value)
                return;
            summary = value;
            OnPropertyChanged(StringLookup.GetString(33499));
        }
    }

    public SolidColorBrush BackgroundColor
    {
        get => backgroundColor;
        set
        {
            // Brushes compare by reference, not by colour, so a new brush with the same colour
            // still counts as a change and raises the event.
            if (ReferenceEquals(backgroundColor, value))
                return;
            backgroundColor = value;
            OnPropertyChanged(StringLookup.GetString(33391));
        }
    }

    public string Description
    {
        get => description;
        set
        {
            if (description == value)
                return;
            description = value;
            OnPropertyChanged(StringLookup.GetString(33407));
        }
    }

    protected void OnPropertyChanged(string propertyName) => 
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Starts with an empty handler that outside code cannot remove, so the event is never null and
    /// raising it always runs at least that handler.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged = delegate { };
}
