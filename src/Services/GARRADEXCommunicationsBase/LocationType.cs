/*
 * Describes one location type with the same DBID, RefID, GUID and FileStatus fields as Location,
 * plus a free-text description. Strings start null and FileStatus starts at 0 because the
 * constructor sets nothing.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class LocationType
{
    private string _DBID;
    private string _refID;
    private string _GUID;
    private int _fileStatus;
    private string _description;
    public LocationType()
	{
	}


    public string DBID
	{
        get {  return _DBID; }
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

    public int FileStatus
	{
        get { return _fileStatus; }
        set { _fileStatus = value; }
    }

	public string Description
	{
        get { return _description; }
        set { _description = value; }
    }
}
