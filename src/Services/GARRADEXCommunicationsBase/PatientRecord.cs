/*
 * Holds one patient's identity, date of birth, address and four telephone numbers as plain get/set
 * properties. The two constructors differ: the parameterless one creates an empty address, while
 * the seven-argument one stores the address it is given, null included.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;

public class PatientRecord
{
    private string _DBID;
    private string _dateOfBirth;
    private string _firstNames;
    private string _familyName;
    private address _address;
    /// <summary>
    /// The four telephone fields are independent, and none falls back to another when it is empty.
    /// </summary>
    private string _homeTelephone;
    private string _mobile;
    private string _workTelephone;
    private string _alternateTelephone;


    /// <summary>
    /// Only the address is created here; every string stays null until assigned.
    /// </summary>
    public PatientRecord()
    {
        Address = new address();
    }

    /// <summary>
    /// The assignments go through the properties, so each field is set as given.
    /// </summary>
    public PatientRecord ( string dbid, string firstNames, string familyName, string dateOfBirth, address address, string homeTelephone, string mobile )
    {
        DBID = dbid;
        FirstNames = firstNames;
        FamilyName = familyName;
        DateOfBirth = dateOfBirth;
        Address = address;
        HomeTelephone = homeTelephone;
        // No argument sets WorkTelephone or AlternateTelephone, so a record built this way has
        // both null until they are assigned.
        Mobile = mobile;
    }

    public string DBID
    {
        get { return _DBID; }
        set { _DBID = value; }
    }

    public string DateOfBirth
    {
        get { return _dateOfBirth; }
        set { _dateOfBirth = value; }
    }

    public string FirstNames
    {
        get { return _firstNames; }
        set { _firstNames = value; }
    }

    public string FamilyName
    {
        get { return _familyName; }
        set { _familyName = value; }
    }

    public address Address
    {
        get { return _address; }
        set { _address = value; }
    }

    public string HomeTelephone
    {
        get { return _homeTelephone; }
        set { _homeTelephone = value; }
    }

    public string Mobile
    {
        get { return _mobile; }
        set { _mobile = value; }
    }
        
    public string WorkTelephone
    {
        get { return _workTelephone; }
        set { _workTelephone = value; }
    }

    public string AlternateTelephone
    {
        get { return _alternateTelephone; }
        set { _alternateTelephone = value; }
    }
}
