/*
 * Groups the data a request can return: the current patient ID, search matches, one patient
 * record, appointments and a coded record. The constructor fills every part except the ID, so
 * callers can read them without null checks until a setter replaces one.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class GARRADEXData
{
    private string _currentPatientId;
    private List<Patient> _patientSearch;
    private PatientRecord _patientRecord;
    private PatientAppointments _patientAppointments;
    private CodedRecord _codedRecord;
    public GARRADEXData()
    {
        // The search list starts with one blank Patient, so Count is 1, not 0, before any real
        // match is added.
        patientSearch = new List<Patient>() { new Patient() };
        patientRecord = new PatientRecord();
        patientRecord.Address = new address();
        patientAppointments = new PatientAppointments();
        codedRecord = new CodedRecord();
    }

    public string currentPatientId
    {
        get { return _currentPatientId; }
        set { _currentPatientId = value;}
    }

    public List<Patient> patientSearch
    {
        get { return _patientSearch; }
        set { _patientSearch = value; }
    }

    public PatientRecord patientRecord
    {
        get { return _patientRecord; }
        set {_patientRecord = value;}
    }

    public PatientAppointments patientAppointments
    {
        get { return _patientAppointments; }
        set { _patientAppointments = value; }
    }

    public CodedRecord codedRecord
    {
        get
        {
            return _codedRecord;
        }
        set
        {
            _codedRecord = value;
        }
    }
}
