/*
 * Carries three independent identifier strings, DBID, RefID and GUID, and is used as
 * Event.AuthorID and Location.LocationTypeID. None is derived from another, and all start null.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class IdentificationCode
{
    private string _DBID;
    private string _refID;
    private string _GUID;

    public IdentificationCode()
    {
    }

    public string DBID
	{
        get { return _DBID; }
        set { _DBID = value; }
    }

    public string RefID
	{
        get { return _refID; }
        set { _refID = value; }
    }

    public string GUID
	{
        get { return _GUID; }
        set { _GUID = value; }
    }
}
