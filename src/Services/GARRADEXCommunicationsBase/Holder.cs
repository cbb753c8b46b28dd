/*
 * Holds a person's two identifiers and three name parts as unchecked get/set strings. All five
 * start null because the constructor sets nothing.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class Holder
{
    private string _DBID;
    private string _refID;
    private string _title;
    private string _firstNames;
    private string _lastName;

    public Holder()
	{
	}

    /// <summary>
    /// DBID and RefID are separate values, and nothing here derives one from the other.
    /// </summary>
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

    public string Title
    {
        get { return _title; }
        set { _title = value; }
    }

    public string FirstNames
    {
        get { return _firstNames; }
        set { _firstNames = value; }
    }

    public string LastName
    {
        get { return _lastName; }
        set { _lastName = value; }
    }
}
