/*
 * Wraps a list of Event objects that the constructor starts empty, though the public setter can
 * replace it with another list or with null.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class EventList
{
    private List<Event> _events;

    public EventList()
    {
        Events = new List<Event>();
    }

    public List<Event> Events
    {
        get { return _events; }
        set { _events = value; }
    }

}
