/*
 * Describes one location as a mutable record: identifiers, a file status, a name, a type
 * reference, an address and contact details, each behind a plain get/set property. The constructor
 * sets nothing, so Address and LocationTypeID stay null until assigned.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class Location
{
    private string _DBID;
    private string _refID;
    private string _GUID;
    private int _fileStatus;
    private string _locationName;
    private IdentificationCode _locationTypeID;
    private address _address;
    private string _telephone;
    private string _e_mail;

	public Location()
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
	
	public int FileStatus
	{
        get { return _fileStatus; }
        set { _fileStatus = value; }
    }

    public string LocationName
    {
        get { return _locationName; }
        set { _locationName = value; }
    }

    public IdentificationCode LocationTypeID
    {
        get { return _locationTypeID; }
        set { _locationTypeID = value; }
    }

    public address Address
    {
        get { return _address; }
        set { _address = value; }
    }

    /// <summary>
    /// It is named Telephone2 but is backed by _telephone, the only telephone field this class has.
    /// </summary>
    public string Telephone2
    {
        get { return _telephone; }
        set { _telephone = value;}
    }

    public string Email
    {
        get { return _e_mail; }
        set { _e_mail = value;}
    }

}
