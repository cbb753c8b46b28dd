/*
 * Wraps a list of Appointment objects that the constructor creates empty, so callers can add to it
 * without a null check until the setter replaces it.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
public class PatientAppointments
{
    private List<Appointment> _appointments;
    public PatientAppointments()
    {
        Appointments = new List<Appointment>();
    }

    public List<Appointment> Appointments
    {
        get { return _appointments; }
        set { _appointments = value; }
    }
}
