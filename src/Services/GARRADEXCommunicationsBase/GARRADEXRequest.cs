/*
 * Names the six GARRADEX request kinds, from session start through the patient calls to logout.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    public enum GARRADEXRequest
    {
        InitializeWithId,
        GetCurrentPatientID,
        GetPatientDemographics,
        GetMatchedPatients,
        SwapPatient,
        LogoutGARRADEX
    }
}
