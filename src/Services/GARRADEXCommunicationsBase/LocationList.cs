/*
 * Wraps a list of Location objects that the constructor starts empty, though the public setter can
 * swap in another list or null.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class LocationList
{
    private List<Location> _locations;

    public LocationList()
	{
        Locations = new List<Location>();
    }

    public List<Location> Locations
    {
        get { return _locations; }
        set { _locations = value; }
    }
}
