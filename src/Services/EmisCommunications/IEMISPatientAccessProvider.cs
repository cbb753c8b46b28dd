/*
 * Declares the calls to a patient-access provider: start a session, read the current patient,
 * fetch demographics, search, switch patient and log out.
 */
namespace ZalsaTor.Services.EmisCommunications
{
    public interface IEmisPatientAccessProvider
    {
        /// <summary>
        /// Results come back only through out parameters, mostly typed object, so callers must cast
        /// them. Every call except Logout reports an error and an outcome object.
        /// </summary>
        void InitializeWithID(int applicationType,
                              string environmentEndpoint,
                              string uci,
                              string volumeGroup,
                              string databaseName,
                              string supplierID,
                              out object cdb,
                              out object productName,
                              out object version,
                              out object loginID,
                              out object error,
                              out object outcome,
                              out object sessionID);

        /// <summary>
        /// The patient ID comes back as an int, the same type that GetPatientDemographics and
        /// SwapPatient take.
        /// </summary>
        void GetCurrentPatientID(string sessionID, 
                                 out int patientId,
                                 out object error,
                                 out object outcome);

        void GetPatientDemographics(string sessionID,
                                    int patientId,
                                    out object demographicRecord,
                                    out object error,
                                    out object outcome);

        void GetMatchedPatient(string sessionID,
                               string searchString,
                               out object matches,
                               out object error,
                               out object outcome);

        void SwapPatient(string sessionID,
                         int patientID,
                         out object error,
                         out object outcome);

        void Logout();
    }
}
