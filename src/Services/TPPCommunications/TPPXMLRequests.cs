using System;
using System.Xml.Linq;
using ZalsaTor.Services.TPPCommunications;

#nullable disable
namespace ZalsaTor.Services.TPPCommunications
{
    /// <summary>
    /// Builds the XML request strings for each patient service call; every request carries the same
    /// key, device id and version given at construction.
    /// </summary>
    public class TPPXMLRequests
    {
        private string _APIKey;
        private string _DeviceID;
        private string _DeviceVersion;
        private string _RequestTimestamp;

        public TPPXMLRequests(string _APIKey, string _DeviceID, string _DeviceVersion)
        {
            this._APIKey = _APIKey;
            this._DeviceID = _DeviceID;
            this._DeviceVersion = _DeviceVersion;
        }

        public string TPPPatientSearchRequest(string Telephone, string Gender)
        {
            // Each request gets a fresh id, and the latest one is kept in _RequestTimestamp.
            this._RequestTimestamp = NewRequestTimestamp();
            // Finds patients whose home telephone and gender match; both values are inserted as
            // element text and escaped by XElement.
            XElement message = new XElement((XName)"GPITF",
                new object[]{
                        (object) new XElement((XName) "APIKey", (object) this._APIKey),
                        (object) new XElement((XName) "DeviceID", (object) this._DeviceID),
                        (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                        (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp),
                        (object) new XElement((XName)"PatientMatchingService", (object)"FindMatching"),
                        (object) new XElement((XName)"Parameters", (object)Parameters.main),
                        (object) new XElement((XName) "ParameterValues",
                            new object[]{ (object) new XElement((XName) "HomeTelephone", (object) Telephone),
                                (object) new XElement((XName) "Gender", (object) Gender)})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// GarradexNumber must be an XML fragment such as "&lt;n&gt;123&lt;/n&gt;", not a bare number,
        /// because it is parsed as an element; plain text makes XElement.Parse throw XmlException.
        /// </summary>
        public string TPPGetPatientRecord(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement xnsNo = XElement.Parse(GarradexNumber);
            XElement message = new XElement((XName)"GPITF", 
                new object[]{ 
                    (object) new XElement((XName) "APIKey", (object) this._APIKey), 
                    (object) new XElement((XName) "DeviceID", (object) this._DeviceID), 
                    (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                    (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp), 
                    (object) new XElement((XName) "PatientMatchingService", (object) "GetSinglePatient"),
                    (object) new XElement((XName) "Parameters", (object) Parameters.main), 
                    (object) new XElement((XName) "ParameterValues",
                        new object[]{ (object) new XElement((XName) "GARRADEXNumber", (object) xnsNo),
                        (object) new XElement((XName) "BornAt", (object) new XElement((XName) "Postcode",
                            (object) string.Empty))})});

            return Utils.GetStringFromElement(message);
        }

        public string TPPSwitchPatientRecord(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            // As in TPPGetPatientRecord, GarradexNumber has to be well-formed XML or parsing throws
            // before any request is built.
            XElement xnsNo = XElement.Parse(GarradexNumber);
            XElement message = new XElement((XName)"GPITF",
                new object[]{
                    (object) new XElement((XName) "APIKey", (object) this._APIKey),
                    (object) new XElement((XName) "DeviceID", (object) this._DeviceID),
                    (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                    (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp),
                    (object) new XElement((XName) "PatientMatchingService", (object) "SwitchPatient"),
                    (object) new XElement((XName) "Parameters", (object) Parameters.main),
                    (object) new XElement((XName) "ParameterValues",
                        new object[]{ (object) new XElement((XName) "GARRADEXNumber", (object) xnsNo), 
                        (object) new XElement((XName) "BornAt", (object) new XElement((XName) "Postcode",
                            (object) string.Empty))})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Asks for the patient currently selected on the server side, so no parameter values are
        /// sent.
        /// </summary>
        public string TPPGetCurrentPatientRecord()
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement xelement = new XElement((XName)"GPITF", new object[]{ 
                (object) new XElement((XName) "APIKey", (object) this._APIKey), 
                (object) new XElement((XName) "DeviceID", (object) this._DeviceID), 
                (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp), 
                (object) new XElement((XName) "PatientMatchingService", (object) "GetCurrentPatient"), 
                (object) new XElement((XName) "Parameters", (object) Parameters.main)});

            return Utils.GetStringFromElement(xelement);
        }

        /// <summary>
        /// Uses the same GetSinglePatient service as a record fetch, with every BornAt address part
        /// sent empty.
        /// </summary>
        public string TPPGetPatientAppointments(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement xnsNo = XElement.Parse(GarradexNumber);
            XElement message = new XElement((XName)"GPITF",
                new object[]{ 
                    (object) new XElement((XName) "APIKey", (object) this._APIKey),
                    (object) new XElement((XName) "DeviceID", (object) this._DeviceID),
                    (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                    (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp),
                    (object) new XElement((XName) "PatientMatchingService", (object) "GetSinglePatient"),
                    (object) new XElement((XName) "Parameters", (object) Parameters.main),
                    (object) new XElement((XName) "ParameterValues",
                        new object[]{
                            (object) new XElement((XName) "GARRADEXNumber", (object) xnsNo),
                            (object) new XElement((XName) "BornAt",
                                new object[]{ (object) new XElement((XName) "PartOfTheBuilding", (object) string.Empty),
                                    (object) new XElement((XName) "Premises", (object) string.Empty),
                                    (object) new XElement((XName) "StreetName", (object) string.Empty),
                                    (object) new XElement((XName) "Locality", (object) string.Empty),
                                    (object) new XElement((XName) "Postcode",
                                        (object) string.Empty)})})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// Builds the same message as TPPGetPatientAppointments; only the method name differs.
        /// </summary>
        public string TPPGetPatientJournal(string GarradexNumber)
        {
            this._RequestTimestamp = NewRequestTimestamp();
            XElement xnsNo = XElement.Parse(GarradexNumber);
            XElement message = new XElement((XName)"GPITF",
                new object[]{ 
                    (object) new XElement((XName) "APIKey", (object) this._APIKey),
                    (object) new XElement((XName) "DeviceID", (object) this._DeviceID),
                    (object) new XElement((XName) "DeviceVersion", (object) this._DeviceVersion),
                    (object) new XElement((XName) "GPITFRequest", (object) this._RequestTimestamp),
                    (object) new XElement((XName) "PatientMatchingService", (object) "GetSinglePatient"),
                    (object) new XElement((XName) "Parameters", (object) Parameters.main),
                    (object) new XElement((XName) "ParameterValues",
                        new object[]{
                            (object) new XElement((XName) "GARRADEXNumber", (object) xnsNo),
                            (object) new XElement((XName) "BornAt",
                                new object[]{ (object) new XElement((XName) "PartOfTheBuilding", (object) string.Empty),
                                    (object) new XElement((XName) "Premises", (object) string.Empty),
                                    (object) new XElement((XName) "StreetName", (object) string.Empty),
                                    (object) new XElement((XName) "Locality", (object) string.Empty),
                                    (object) new XElement((XName) "Postcode",
                                        (object) string.Empty)})})});

            return Utils.GetStringFromElement(message);
        }

        /// <summary>
        /// The id is the UTC time to hundredths of a second followed by a new GUID, e.g.
        /// "2024010112300512" then "3f2b…", so two calls in the same hundredth still differ.
        /// </summary>
        private string NewRequestTimestamp()
        {
            this._RequestTimestamp = $"{DateTime.UtcNow:yyyyMMddHHmmssff}" + Guid.NewGuid().ToString();
            return this._RequestTimestamp;
        }
    }
}
