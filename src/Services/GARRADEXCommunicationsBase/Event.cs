/*
 * Holds one event entry as a mutable record. Each field is a private backing field behind a plain
 * get/set property, with no checks, parsing or defaults. Nested parts such as the author, the
 * codes and the numeric value are separate objects. They stay null until a caller assigns them, so
 * readers must test them before dereferencing.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Coverage tools leave this type out of their figures.
/// </summary>
[ExcludeFromCodeCoverage]
public class Event
{
    private string _DBID;
    private string _refID;
    private string _GUID;
    private int _fileStatus;
    /// <summary>
    /// Date and time are held as raw strings in two separate fields, and nothing here parses or
    /// checks their format.
    /// </summary>
    private string _assignedDate;
    private int _datePart;
    private string _assignedTime;
    private IdentificationCode _authorID;
    private OriginalAuthor _originalAuthor;
    private string _displayTerm;
    private string _descriptiveText;
    private int _policyID;
    /// <summary>
    /// Code and TermID share the MedicalCode type but are separate references, so setting one does
    /// not set the other.
    /// </summary>
    private MedicalCode _code;
    private MedicalCode _termID;
    /// <summary>
    /// This is nullable, unlike the other int fields, so an unset group (null) stays distinct from
    /// a group numbered 0.
    /// </summary>
    private int? _groupID;
    private NumericValue _numericValue;
    private int _abnormal;
    private int _eventType;

    /// <summary>
    /// Every field keeps its default: strings and nested objects are null, ints are 0 and GroupID
    /// is null.
    /// </summary>
    public Event ()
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

    public string AssignedDate
    {
        get { return _assignedDate; }
        set { _assignedDate = value; }
    }

    public int DatePart
    {
        get { return _datePart; }
        set { _datePart = value; }
    }

    public string AssignedTime
    {
        get { return _assignedTime; }
        set { _assignedTime = value; }
    }

    public IdentificationCode AuthorID
    {
        get { return _authorID; }
        set { _authorID = value; }
    }

    public OriginalAuthor OriginalAuthor
    {
        get { return _originalAuthor; }
        set { _originalAuthor = value; }
    }

    public string DisplayTerm
    {
        get { return _displayTerm; }
        set { _displayTerm = value; }
    }

    public string DescriptiveText
    {
        get { return _descriptiveText; }
        set { _descriptiveText = value; }
    }

    public int PolicyID
    {
        get { return _policyID; }
        set { _policyID = value; }
    }

    public MedicalCode Code
    {
        get { return _code; }
        set { _code = value; }
    }

    public MedicalCode TermID
    {
        get { return _termID; }
        set { _termID = value; }
    }

    public int? GroupID
    {
        get { return _groupID; }
        set { _groupID = value; }
    }

    public NumericValue NumericValue
    {
        get { return _numericValue; }
        set { _numericValue = value; }
    }

    public int Abnormal
    {
        get { return _abnormal; }
        set { _abnormal = value; }
    }

    public int EventType
    {
        get { return _eventType; }
        set { _eventType = value; }
    }
}
