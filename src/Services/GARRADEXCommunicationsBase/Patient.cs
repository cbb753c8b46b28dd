namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Interfaces;

/// <summary>
/// One patient search result.
/// </summary>
public class Patient
{
    private string _DBID;
    /// <summary>
    /// Kept apart from DBID so the form received from the system can be held next to the form used
    /// elsewhere.
    /// </summary>
    private string _rawDBID;
    private string _title;
    private string _firstNames;
    private string _familyName;
    private string _dateOfBirth;
    private PatientState _status;

    public Patient()
    {
    }

    /// <summary>
    /// Status defaults to Alive when not given.
    /// </summary>
    public Patient(string dBID, string title, string firstNames, string familyName, string dateOfBirth, PatientState status = PatientState.Alive)
    {
        DBID = dBID;
        Title = title;
        FirstNames = firstNames;
        FamilyName = familyName;
        DateOfBirth = dateOfBirth;
        Status = status;
    }

    public string DBID
    {
        get { return _DBID; }
        set { _DBID = value; }
    }

    public string rawDBID
    {
        get { return _rawDBID; }
        set { _rawDBID = value; }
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

    public string FamilyName
    {
        get { return _familyName; }
        set { _familyName = value; }
    }

    public string DateOfBirth
    {
        get { return _dateOfBirth; }
        set { _dateOfBirth = value; }
    }

    public PatientState Status
    {
        get { return _status; }
        set {  _status = value; }
    }

    /// <summary>
    /// True only when all five text fields are null or empty. rawDBID and Status are ignored, so a
    /// blank Patient with a raw ID still counts as empty. GARRADEXData seeds its search list with such a
    /// blank entry.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty( DBID ) &&
       string.IsNullOrEmpty( Title ) &&
       string.IsNullOrEmpty( FirstNames ) &&
       string.IsNullOrEmpty( FamilyName ) &&
       string.IsNullOrEmpty( DateOfBirth );
}
