/*
 * Talks to the clinical system through a socket provider: it builds XML requests with
 * TPPXMLRequests, reads the replies with TPPXmlParser and packs the results into GARRADEXOutcome
 * objects for the base class. Every request goes through TPPSocketRequest. That method also picks
 * up a device identifier returned by the server and saves it in the Windows credential store.
 * APIKey, DeviceID and DeviceVersion are shared state, copied into each new request builder.
 * APIKey is only set by GARRADEXAuthDetailsObtainedCorrectly, so requests built before that carry
 * a null key. The appointment and journal calls share a one-entry cache of the last raw reply,
 * keyed by patient id.
 */
using AdysTech.CredentialManager;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ZalsaTor.Services.TPPCommunications
{
    public class TPPComms : GARRADEXComms, INHSComms
    {
        private static readonly ILogger _logger = Logger.GenLogger;
        /// <summary>
        /// Transport used by every exchange in TPPSocketRequest; set once by the constructor.
        /// </summary>
        private readonly ITPPSocketProvider _socketProvider;

        /// <summary>
        /// Uses DefaultTPPSocketProvider as the transport.
        /// </summary>
        public TPPComms() : this(new DefaultTPPSocketProvider())
        {
        }

        /// <summary>
        /// Reads DeviceID from the credential entry named by Strings.y. With no entry, DeviceID is
        /// empty, which makes TPPSocketRequest look the entry up again before sending.
        /// </summary>
        public TPPComms(ITPPSocketProvider socketProvider)
        {
            _socketProvider = socketProvider;
            gpSystem = Strings.o;
            clickToDialOriginalHeight = 295.0;
            DetailsAPIRequest = Strings.l;
            var cred = AdysTech.CredentialManager.CredentialManager.GetCredentials(Strings.y, CredentialType.Generic);
            if (cred != null)
            {
                DeviceID = cred.Password;
            }
            else
            {
                DeviceID = string.Empty;
            }
            // If GetRunningVersion returns null, the ?. yields null and the concatenation leaves
            // just Strings.i.
            DeviceVersion = Strings.i + Utils.GetRunningVersion()?.ToString();
        }

        /// <summary>
        /// Raw reply of the last appointment or journal request. The demographic call resets it to
        /// null, which the readers treat as no cached reply.
        /// </summary>
        private string _recordReply;
        /// <summary>
        /// Patient id the cached reply belongs to; it is not cleared when _recordReply is reset.
        /// </summary>
        private string _recordReplyPatientId;

        public string APIKey { get; set; }
        public string DeviceID { get; set; }
        public string DeviceVersion { get; set; }
        public string RequestUID { get; set; }
        public string DetailsAPIRequest { get; set; }

        /// <summary>
        /// Deserializes the auth JSON and takes tppId as the API key. A reply without tppId returns
        /// false and leaves APIKey as it was.
        /// </summary>
        public override bool GARRADEXAuthDetailsObtainedCorrectly(string authDetailsJson)
        {
            bool success = false;
            TPPDetailsResponse responseObject = JsonConvert.DeserializeObject<TPPDetailsResponse>(authDetailsJson);
            if (responseObject.tppId == null)
            {
                success = false;
            }
            else
            {
                APIKey = responseObject.tppId;
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Sends one message through the provider and returns the raw reply unchanged, after
        /// checking it for a new device identifier.
        /// </summary>
        public string TPPSocketRequest(string message)
        {
            int timeoutTpp = AppSettings.TppReceiveTimeoutMillis;
            // With no device id yet, the configured receive timeout is replaced by 0 and the
            // credential store is read again. DeviceID stays empty if there is still no entry.
            if (DeviceID == string.Empty)
            {
                timeoutTpp = 0;
                var credentials = AdysTech.CredentialManager.CredentialManager.GetCredentials(Strings.y, CredentialType.Generic);
                if (credentials != null) DeviceID = credentials.Password;
            }
            string serverResponse = _socketProvider.TPPConnect(message, timeoutTpp);
            TPPXmlParser xmlParser = new TPPXmlParser();
            string newDeviceID = xmlParser.TPPGetDeviceIDKey(serverResponse);
            // Saves only a non-empty id that is not Strings.n and differs from the current one.
            // For example, DeviceID "A" and a reply carrying "A" writes nothing, while a reply
            // carrying "B" saves "B" and updates DeviceID.
            if (!string.IsNullOrEmpty(newDeviceID) && newDeviceID != Strings.n && DeviceID != newDeviceID)
            {
                var credentials = new NetworkCredential(Strings.m, newDeviceID);
                // Stored with LocalMachine persistence under the same target the constructor
                // reads, so the id is found on the next start.
                AdysTech.CredentialManager.CredentialManager.SaveCredentials(Strings.y, credentials, CredentialType.Generic, false, AdysTech.CredentialManager.Persistence.LocalMachine);
                DeviceID = newDeviceID;
            }
            return serverResponse;
        }

        /// <summary>
        /// Initialisation is just a query for the currently open patient.
        /// </summary>
        public override async Task<GARRADEXOutcome> InitialiseGARRADEXAsync()
        {
            return await GetCurrentPatientIDAsync();
        }

        /// <summary>
        /// The socket exchange runs on the thread pool through Task.Run, so the caller awaits
        /// instead of blocking.
        /// </summary>
        public override async Task<GARRADEXOutcome> GetCurrentPatientIDAsync()
        {
            GARRADEXOutcome outcomeStructure = new GARRADEXOutcome();
            string rawResponse = null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;
            Logger.StoreLog(Strings.e, LoggingEventFrom.GARRADEX);

            TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
            string requestMessage = requestCreator.TPPGetCurrentPatientRecord();
            rawResponse = await Task.Run(() => TPPSocketRequest(requestMessage));
            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                // On an error reply only currentPatientId gets the Strings.j value;
                // patientRecord.DBID is left untouched.
                outcomeStructure.garradexData.currentPatientId = Strings.j;
                outcomeStructure.success = false;
                SetErrorMessageFromTPPweb(outcomeStructure, errorResponse);
            }
            else
            {
                outcomeStructure.garradexData.patientRecord.DBID = xmlparser.ParseCurrentPatientID(rawResponse);
                if (string.IsNullOrEmpty(outcomeStructure.garradexData.patientRecord.DBID))
                {
                    // An empty parsed id is replaced by Strings.j, so callers get that value
                    // instead of an empty string.
                    outcomeStructure.garradexData.patientRecord.DBID = Strings.j;
                }
                outcomeStructure.garradexData.currentPatientId = outcomeStructure.garradexData.patientRecord.DBID;
                outcomeStructure.success = true;
            }
            return outcomeStructure;
        }

        /// <summary>
        /// Runs two searches on the same number, first with Strings.c and then with Strings.a. The
        /// socket calls here run on the calling thread, with no Task.Run.
        /// </summary>
        public override async Task<GARRADEXOutcome> GetMatchedPatientsAsync(string telno)
        {
            string rawResponse = null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;

            // A null number becomes empty and every Strings.k is removed before the number is used
            // in the search requests.
            string incomingTel = (telno ?? string.Empty).Replace(Strings.k, string.Empty);
            Logger.StoreLog(Strings.f + Utils.HideLastCharacters(telno, 4), LoggingEventFrom.GARRADEX);

            TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
            string requestMessage = requestCreator.TPPPatientSearchRequest(incomingTel, Strings.c);
            rawResponse = TPPSocketRequest(requestMessage);
            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            var bestMatches = new GARRADEXOutcome();
            if (errorResponse.isError)
            {
                SetErrorMessageFromTPPweb(bestMatches, errorResponse);
            }
            else
            {
                bestMatches.garradexData.patientSearch = xmlparser.ParsePatientsXml(rawResponse);
                bestMatches.success = true;
            }

            // If the first search fails, its outcome and error are returned and the second search
            // is never sent.
            if (!bestMatches.success) return bestMatches;

            GARRADEXOutcome additionalMatches = new GARRADEXOutcome();
            requestMessage = requestCreator.TPPPatientSearchRequest(incomingTel, Strings.a);
            rawResponse = TPPSocketRequest(requestMessage);
            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                // If the second search fails, its error outcome is returned and the first search's
                // results are dropped.
                SetErrorMessageFromTPPweb(additionalMatches, errorResponse);
            }
            else
            {
                additionalMatches.garradexData.patientSearch = xmlparser.ParsePatientsXml(rawResponse);
                additionalMatches.success = true;
            }
            if (additionalMatches.success)
            {
                // First-search results are appended after the second's. For example, 2
                // second-search hits plus 3 first-search hits give a list of 5 with the second's 2
                // at the front; AddRange removes no duplicates.
                additionalMatches.garradexData.patientSearch.AddRange(bestMatches.garradexData.patientSearch);
                // Both searches succeeded but found nobody, so the outcome is turned into a
                // failure with the Strings.p message.
                if (additionalMatches.garradexData.patientSearch.Count == 0)
                {
                    additionalMatches.success = false;
                    additionalMatches.extraExplanationForUser = Strings.p;
                }
            }
            return additionalMatches;
        }

        /// <summary>
        /// Fetches one patient's record. Success is set only when the parsed record has a DBID; an
        /// error reply is reported through SetErrorMessageFromTPPweb.
        /// </summary>
        public override async Task<GARRADEXOutcome> GetPatientDemographicAsync(string patientId)
        {
            GARRADEXOutcome outcomeStructure = new GARRADEXOutcome();

            string rawResponse = null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;
            // Clearing the cached reply forces the next appointment or journal call to send a
            // fresh request, even for the same patient.
            _recordReply = null;

            Logger.StoreLog(Strings.d + Utils.GetValueFromXMLStringElement(patientId), LoggingEventFrom.GARRADEX);

            TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
            string requestMessage = requestCreator.TPPGetPatientRecord(patientId);
            rawResponse = await Task.Run(() => TPPSocketRequest(requestMessage));
            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                SetErrorMessageFromTPPweb(outcomeStructure, errorResponse);
            }
            else
            {
                outcomeStructure.garradexData.patientRecord = xmlparser.ParsePatientDemographicXml(rawResponse);
                if (!string.IsNullOrEmpty(outcomeStructure.garradexData.patientRecord.DBID))
                {
                    outcomeStructure.success = true;
                }
            }
            return outcomeStructure;
        }

        /// <summary>
        /// Asks the server to switch to the given patient. When the reply is an open-record
        /// response, the switch is confirmed by a second request for the currently open patient.
        /// </summary>
        public override async Task<GARRADEXOutcome> SwapPatientAsync(string patientId)
        {
            GARRADEXOutcome outcomeStructure = new GARRADEXOutcome();

            string switchedPatientId;
            string requestMessage;
            string rawResponse = null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;

            Logger.StoreLog(Strings.g + Utils.GetValueFromXMLStringElement(patientId), LoggingEventFrom.GARRADEX);

            TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
            requestMessage = requestCreator.TPPSwitchPatientRecord(patientId);
            rawResponse = TPPSocketRequest(requestMessage);
            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                SetErrorMessageFromTPPweb(outcomeStructure, errorResponse);
            }
            else if(xmlparser.CheckForOpenRecordResponse(rawResponse))
            {
                switchedPatientId = xmlparser.ParseCurrentPatientID(rawResponse);
                var currentPid = await GetCurrentPatientIDAsync();
                // The id in the switch reply must equal the one the server now reports as open;
                // otherwise the Strings.b message is set.
                if (currentPid.garradexData.currentPatientId != switchedPatientId)
                {
                    outcomeStructure.success = false;
                    outcomeStructure.errorDescriptionFromGARRADEX = Strings.b;
                    outcomeStructure.extraExplanationForUser = Strings.b;
                }
                else
                {
                    outcomeStructure.success = true;
                }
                switchedPatientId = null;
            }
            else
            {
                outcomeStructure.success = false;
                // A reply that is neither an error nor an open-record response fails with the
                // Strings.h description.
                outcomeStructure.errorDescriptionFromGARRADEX = Strings.h;
            }
            return outcomeStructure;
        }

        /// <summary>
        /// Copies the server error into both outcome messages, marks the outcome failed and logs
        /// it. Error text containing Strings.q is replaced by Strings.r first; this changes the
        /// passed errorResponse itself.
        /// </summary>
        private static void SetErrorMessageFromTPPweb(GARRADEXOutcome outcomeStructure, TPPErrorResponse errorResponse)
        {
            if (errorResponse.error.Contains(Strings.q))
            {
                errorResponse.error = Strings.r;
            }
            outcomeStructure.success = false;
            outcomeStructure.errorDescriptionFromGARRADEX = errorResponse.error;
            outcomeStructure.extraExplanationForUser = errorResponse.error;
            Logger.StoreLog(Strings.s + errorResponse.error, LoggingEventFrom.GARRADEX);
        }

        public override async Task<GARRADEXOutcome> GetPatientAppointmentsAsync(string patientId)
        {
            GARRADEXOutcome outcomeStructure = new GARRADEXOutcome();
            // When the cached raw response is this patient's, it is parsed directly and no request
            // is sent.
            string rawResponse = _recordReplyPatientId == patientId ? _recordReply : null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;

            Logger.StoreLog(Strings.d + Utils.GetValueFromXMLStringElement(patientId), LoggingEventFrom.GARRADEX);

            // A request is made on a cache miss, or when the cached reply is null after a
            // demographic call.
            if (rawResponse == null)
            {
                TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
                string requestMessage = requestCreator.TPPGetPatientAppointments(patientId);
                var response = await Task.Run(() =>TPPSocketRequest(requestMessage));
                // The reply is cached whether or not it is an error, so a repeat call for the same
                // patient reparses it without sending anything.
                _recordReply = response;
                _recordReplyPatientId = patientId;
                rawResponse = _recordReply;
            }

            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                SetErrorMessageFromTPPweb(outcomeStructure, errorResponse);
            }
            else
            {
                outcomeStructure.garradexData.patientAppointments = xmlparser.ParsePatientAppointmentsXml(rawResponse);
                outcomeStructure.success = true;
            }
            return outcomeStructure;
        }

        /// <summary>
        /// Returns the parsed journal. On an error reply the message is only logged through
        /// SetErrorMessageFromTPPweb, and an empty PatientJournal is returned.
        /// </summary>
        public override async Task<PatientJournal> GetPatientJournalAsync(string patientId)
        {
            PatientJournal journal = new PatientJournal();
            GARRADEXOutcome outcomeStructure = new GARRADEXOutcome();

            // Uses the same cached raw response as the appointment call. When it is this
            // patient's, no journal request is made.
            string rawResponse = _recordReplyPatientId == patientId ? _recordReply : null;
            TPPXmlParser xmlparser = new TPPXmlParser();
            TPPErrorResponse errorResponse = null;

            Logger.StoreLog(Strings.d + Utils.GetValueFromXMLStringElement(patientId), LoggingEventFrom.GARRADEX);

            if (rawResponse == null)
            {
                TPPXMLRequests requestCreator = new TPPXMLRequests(this.APIKey, DeviceID, DeviceVersion);
                string requestMessage = requestCreator.TPPGetPatientJournal(patientId);
                var response = await Task.Run(() => TPPSocketRequest(requestMessage));
                _recordReply = response;
                _recordReplyPatientId = patientId;
                rawResponse = _recordReply; 
            }

            errorResponse = xmlparser.CheckForErrorResponse(rawResponse);
            if (errorResponse.isError)
            {
                SetErrorMessageFromTPPweb(outcomeStructure, errorResponse);
            }
            else
            {
                journal = xmlparser.ParsePatientJournalXml(rawResponse);
            }
            return journal;
        }

        /// <summary>
        /// Completes at once without sending anything to the server.
        /// </summary>
        public override async Task LogOutGARRADEXAsync()
        {
            return;
        }
    }
}
