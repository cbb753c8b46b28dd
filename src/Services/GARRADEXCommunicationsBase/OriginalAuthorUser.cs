/*
 * Holds the DBID, RefID and GUID strings for the user inside OriginalAuthor. It has the same shape
 * as IdentificationCode but is a separate type, so the two are not interchangeable.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class OriginalAuthorUser
{
    private string _DBID;
    private string _refID;
    private string _GUID;

    public OriginalAuthorUser()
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
