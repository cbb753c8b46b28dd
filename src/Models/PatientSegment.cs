/*
 * Patient-view sections; Details is zero, the default value of this enum.
 */
namespace ZalsaTor.Models;
public enum PatientSegment
{
    Details,
    Call,
    SMS,
    Journal,
    Appointments
}
