/*
 * Builds XML request strings for TPP patient-matching calls, one method per call type. Every
 * method first stamps a fresh request identifier, then assembles a GPITF root whose children
 * always come in the same order: APIKey, DeviceID, DeviceVersion, GPITFRequest,
 * PatientMatchingService, Parameters, then ParameterValues for the calls that take inputs. The key
 * and device values come from the constructor and are reused in every request, and Parameters.main
 * fills the Parameters element each time. The tree is turned into text by
 * Utils.GetStringFromElement; nothing in this class sends it.
 */
using System;
using System.Xml.Linq;
using ZalsaTor.Services.TPPCommunications;

#nullable disable
namespace ZalsaTor.Services.TPPCommunications
{
    public class TPPXMLRequests
    {
        /// <summary>
        /// Set once by the constructor and copied into every request; a null value gives an empty
        /// element.
        /// </summary>
        private string _APIKey;
        private string _DeviceID;
        private string _DeviceVersion;
        /// <summary>
        /// Holds only the identifier of the most recent request built by this instance.
        /// </summary>
        private string _RequestTimestamp;

        /// <summary>
        /// No checks are made here; the values are used exactly as given.
        /// </summary>
        public TPPXMLRequests(string apiKey, string deviceID, string deviceVersion)
        {
            this._APIKey = apiKey;
            this._DeviceID = deviceID;
            this._DeviceVersion = deviceVersion;
        }

        /// <summary>
        /// Telephone and Gender are placed as text, so XML special characters are escaped rather
        /// than parsed, unlike the GARRADEX number in the other methods.
        /// </summary>
        public string TPPPatientSearchRequest(string Telephone, string Gender)
        {
            // Each call overwrites the stored identifier before building, so every request from
            // one instance gets its own GPITFRequest value.
            this._RequestTimestamp = NewRequestTimestamp();
            XElement message = new XElement("GPITF",
                new object[]{
                        new XElement("APIKey", this._APIKey),
                        new XElement("DeviceID", this._DeviceID),
                        new XElement("DeviceVersion", this._DeviceVersion),
                        new XElement("GPITFRequest", this._RequestTimestamp),
                        new XElement("PatientMatchingService", "FindMatching"),
                        new XElement("Parameters", Parameters.main),
                        new XElement("ParameterValues",
                            new object[]{ new XElement("HomeTelephone", Telephone),
                                new XElement("Gender", Gender)})});

            // The caller receives serialized text, not the XElement.
            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// GarradexNumber must be an XML fragment such as "&lt;n&gt;123&lt;/n&gt;", not a bare number,
        /// because it is parsed as an element; plain text makes XElement.Parse throw XmlException.
        /// </summary>
        public string TPPGetPatientRecord(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement patientNumber = XElement.Parse(GarradexNumber);
            // The parsed fragment becomes a child element, so "<n>123</n>" yields
            // <GARRADEXNumber><n>123</n></GARRADEXNumber>; BornAt carries only an empty Postcode.
            XElement message = new XElement("GPITF", 
                new object[]{ 
                    new XElement("APIKey", this._APIKey), 
                    new XElement("DeviceID", this._DeviceID), 
                    new XElement("DeviceVersion", this._DeviceVersion),
                    new XElement("GPITFRequest", this._RequestTimestamp), 
                    new XElement("PatientMatchingService", "GetSinglePatient"),
                    new XElement("Parameters", Parameters.main), 
                    new XElement("ParameterValues",
                        new object[]{ new XElement("GARRADEXNumber", patientNumber),
                        new XElement("BornAt", new XElement("Postcode",
                            string.Empty))})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Builds the same message as TPPGetPatientRecord except that the service name is
        /// SwitchPatient.
        /// </summary>
        public string TPPSwitchPatientRecord(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            // As in TPPGetPatientRecord, GarradexNumber has to be well-formed XML or parsing throws
            // before any request is built.
            XElement patientNumber = XElement.Parse(GarradexNumber);
            XElement message = new XElement("GPITF",
                new object[]{
                    new XElement("APIKey", this._APIKey),
                    new XElement("DeviceID", this._DeviceID),
                    new XElement("DeviceVersion", this._DeviceVersion),
                    new XElement("GPITFRequest", this._RequestTimestamp),
                    new XElement("PatientMatchingService", "SwitchPatient"),
                    new XElement("Parameters", Parameters.main),
                    new XElement("ParameterValues",
                        new object[]{ new XElement("GARRADEXNumber", patientNumber), 
                        new XElement("BornAt", new XElement("Postcode",
                            string.Empty))})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Takes no inputs, so the message ends at Parameters with no ParameterValues element.
        /// </summary>
        public string TPPGetCurrentPatientRecord()
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement message = new XElement("GPITF", new object[]{ 
                new XElement("APIKey", this._APIKey), 
                new XElement("DeviceID", this._DeviceID), 
                new XElement("DeviceVersion", this._DeviceVersion),
                new XElement("GPITFRequest", this._RequestTimestamp), 
                new XElement("PatientMatchingService", "GetCurrentPatient"), 
                new XElement("Parameters", Parameters.main)});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Asks the GetSinglePatient service, as TPPGetPatientRecord does, but BornAt lists five
        /// empty address parts instead of only Postcode.
        /// </summary>
        public string TPPGetPatientAppointments(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            // Parsing runs before the message is built, so malformed input throws XmlException and
            // no string is returned.
            XElement patientNumber = XElement.Parse(GarradexNumber);
            XElement message = new XElement("GPITF",
                new object[]{ 
                    new XElement("APIKey", this._APIKey),
                    new XElement("DeviceID", this._DeviceID),
                    new XElement("DeviceVersion", this._DeviceVersion),
                    new XElement("GPITFRequest", this._RequestTimestamp),
                    new XElement("PatientMatchingService", "GetSinglePatient"),
                    new XElement("Parameters", Parameters.main),
                    new XElement("ParameterValues",
                        new object[]{
                            new XElement("GARRADEXNumber", patientNumber),
                            new XElement("BornAt",
                                new object[]{ new XElement("PartOfTheBuilding", string.Empty),
                                    new XElement("Premises", string.Empty),
                                    new XElement("StreetName", string.Empty),
                                    new XElement("Locality", string.Empty),
                                    new XElement("Postcode",
                                        string.Empty)})})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Produces the same element tree as TPPGetPatientAppointments; only the method name
        /// differs.
        /// </summary>
        public string TPPGetPatientJournal(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement patientNumber = XElement.Parse(GarradexNumber);
            XElement message = new XElement("GPITF",
                new object[]{ 
                    new XElement("APIKey", this._APIKey),
                    new XElement("DeviceID", this._DeviceID),
                    new XElement("DeviceVersion", this._DeviceVersion),
                    new XElement("GPITFRequest", this._RequestTimestamp),
                    new XElement("PatientMatchingService", "GetSinglePatient"),
                    new XElement("Parameters", Parameters.main),
                    new XElement("ParameterValues",
                        new object[]{
                            new XElement("GARRADEXNumber", patientNumber),
                            new XElement("BornAt",
                                new object[]{ new XElement("PartOfTheBuilding", string.Empty),
                                    new XElement("Premises", string.Empty),
                                    new XElement("StreetName", string.Empty),
                                    new XElement("Locality", string.Empty),
                                    new XElement("Postcode",
                                        string.Empty)})})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Makes the GPITFRequest value: 16 digits from the UTC clock (year, month, day, hour,
        /// minute, second, hundredths) followed by a 36-character hyphenated GUID, 52 characters in
        /// all.
        /// </summary>
        private string NewRequestTimestamp()
        {
            // The GUID keeps identifiers distinct when two requests fall in the same hundredth of
            // a second.
            this._RequestTimestamp = $"{DateTime.UtcNow:yyyyMMddHHmmssff}" + Guid.NewGuid().ToString();
            return this._RequestTimestamp;
        }
    }
}
