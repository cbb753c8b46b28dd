/*
 * Wraps a list of LocationType objects that the constructor creates empty. The singular field
 * _locationType backs the plural LocationTypes property.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class LocationTypeList
{ 
    private List<LocationType> _locationType;
    public LocationTypeList()
	{
        LocationTypes = new List<LocationType>();
    }

    public List<LocationType> LocationTypes
    {
        get { return _locationType; }
        set { _locationType = value; }
    }
}
