/*
 * Properties carry connection settings and a window height. Patient methods take string IDs or
 * search text and return a GARRADEXOutcome, while logout returns nothing and the auth check turns
 * a JSON string into a bool.
 */
namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    /// <summary>
    /// Common surface over the supported GP clinical systems; every patient call returns an
    /// GARRADEXOutcome.
    /// </summary>
    public interface INHSComms
    {
        double clickToDialOriginalHeight { get; set; }
        string gpSystem { get; set; }
        string DetailsAPIRequest { get; set; }
        string databaseName { get; set; }
        string SupplierID { get; set; }
        string environmentEndpoint { get; set; }

        GARRADEXOutcome GetCurrentPatientID();
        GARRADEXOutcome GetMatchedPatients(string SearchString);
        GARRADEXOutcome GetPatientDemographic(string patientId);
        GARRADEXOutcome InitialiseGARRADEX();
        void LogOutGARRADEX();
        GARRADEXOutcome SwapPatient(string patientID);
        bool GARRADEXAuthDetailsObtainedCorrectly(string authDetailsJson);

    }
}
