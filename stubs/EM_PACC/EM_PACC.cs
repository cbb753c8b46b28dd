// Stand-in for EM_PACC, the COM type library of EMIS Web's partner API. EMIS Web is a host program
// that is not available here, so every call answers as the API does when it cannot reach EMIS Web,
// and the app's own error path runs.

namespace EM_PACC
{
    /// <summary>
    /// The partner API's patient access object: only the members ZalsaTor calls.
    /// </summary>
    public class PatientAccessEMISWebV4_3Class
    {
        private const string NotAvailable = "EMIS Web is not available on this machine";

        /// <summary>
        /// The outcome code for "EMIS Web could not be reached".
        /// </summary>
        private const int NotReached = 2;

        public void InitializeWithID(int applicationType, string environmentEndpoint, string uci, string volumeGroup, string databaseName, string supplierID,
            out object cdb, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            cdb = productName = version = loginID = sessionID = string.Empty;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void GetCurrentPatientID(string sessionID, out int patientId, out object error, out object outcome)
        {
            patientId = 0;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void GetPatientDemographics(string sessionID, int patientId, out object demographicRecord, out object error, out object outcome)
        {
            demographicRecord = string.Empty;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void GetMatchedPatient(string sessionID, string searchString, out object matches, out object error, out object outcome)
        {
            matches = string.Empty;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void SwapPatient(string sessionID, int patientID, out object error, out object outcome)
        {
            error = NotAvailable;
            outcome = NotReached;
        }

        public void GetPatientAppointments(string sessionId, string patientId, string startDate, string endDate, out object appointments, out object error, out object outcome)
        {
            appointments = string.Empty;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void GetMedicalRecord(string sessionID, int patientId, out object medicalRecord, out object error, out object outcome)
        {
            medicalRecord = string.Empty;
            error = NotAvailable;
            outcome = NotReached;
        }

        public void Logout()
        {
        }
    }
}
