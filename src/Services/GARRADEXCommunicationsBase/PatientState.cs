/*
 * Two-value patient status: Alive or Deceased.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    public enum PatientState
    {
        Alive,
        Deceased
    }
}
