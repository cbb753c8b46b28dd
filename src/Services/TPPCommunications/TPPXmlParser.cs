using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using ZalsaTor.Models.Data;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

#nullable disable
namespace ZalsaTor.Services.TPPCommunications
{
    /// <summary>
    /// Reads the replies of the TPP service: one or more ClientIntegrationResponse elements (see
    /// TPPErrors/TPPTemplates). A patient id is the first element of the reply's Identity, as XML,
    /// e.g. "&lt;GARRADEXNumber&gt;7835438275&lt;/GARRADEXNumber&gt;", the form the requests take.
    /// </summary>
    public class TPPXmlParser
    {
        /// <summary>
        /// Empty when the reply is no XML (one of TPPSocket's failure codes) or has no DeviceID.
        /// </summary>
        public string TPPGetDeviceIDKey(string response)
        {
            return Load(response)?.Descendants("DeviceID").FirstOrDefault()?.Value ?? string.Empty;
        }

        /// <summary>
        /// A reply with an ErrorMessage is an error; so is anything that is no reply at all, such as
        /// TPPSocket's "SocketException", which then becomes the error text.
        /// </summary>
        public TPPErrorResponse CheckForErrorResponse(string response)
        {
            TPPErrorResponse errorResponse = new TPPErrorResponse();
            XElement replies = Load(response);
            XElement error = replies?.Descendants("ErrorMessage").FirstOrDefault();
            if (replies?.Element("ClientIntegrationResponse") == null || error != null)
            {
                errorResponse.isError = true;
                errorResponse.error = error?.Value ?? response;
                errorResponse.isPermanent = replies?.Descendants("PermanentError").FirstOrDefault()?.Value == "true";
            }
            return errorResponse;
        }

        public string ParseCurrentPatientID(string response)
        {
            return PatientId(Load(response));
        }

        public bool CheckForOpenRecordResponse(string response)
        {
            return Load(response)?.Descendants("RecordState").Any(state => state.Value == "Open") ?? false;
        }

        public List<Patient> ParsePatientsXml(string response)
        {
            return Load(response).Descendants("Result")
                .Select(result => new Patient(PatientId(result), Text(result, "Title"), Text(result, "FirstName"), Text(result, "Surname"), Text(result, "DateOfBirth")))
                .ToList();
        }

        /// <summary>
        /// A reply without Demographics gives a record with no DBID.
        /// </summary>
        public PatientRecord ParsePatientDemographicXml(string response)
        {
            PatientRecord record = new PatientRecord();
            XElement reply = Load(response);
            XElement demographics = reply?.Descendants("Demographics").FirstOrDefault();
            if (demographics == null)
            {
                return record;
            }

            record.DBID = PatientId(reply);
            record.FirstNames = Text(demographics, "FirstName");
            record.FamilyName = Text(demographics, "Surname");
            record.DateOfBirth = Text(demographics, "DateOfBirth");
            record.HomeTelephone = Text(demographics, "HomeTelephone");
            record.WorkTelephone = Text(demographics, "WorkTelephone");
            record.Mobile = Text(demographics, "MobileTelephone");
            record.AlternateTelephone = Text(demographics, "AlternateTelephone");
            XElement address = demographics.Element("Address");
            if (address != null)
            {
                record.Address = new address((Text(address, "HouseName") + " " + Text(address, "HouseNumber")).Trim(), Text(address, "Road"),
                    Text(address, "Locality"), Text(address, "Town"), Text(address, "County"), Text(address, "Postcode"));
            }
            return record;
        }

        /// <summary>
        /// The appointments of the record's NonClinical part; the clinician is the holder.
        /// </summary>
        public PatientAppointments ParsePatientAppointmentsXml(string response)
        {
            PatientAppointments appointments = new PatientAppointments();
            foreach (XElement booked in Load(response).Descendants("NonClinical").Elements("Appointment"))
            {
                // e.g. "2014-03-26T14:55:00"
                string[] dateTime = (Text(booked, "DateTime") ?? string.Empty).Split('T');
                Appointment appointment = new Appointment
                {
                    SlotID = Text(booked, "AppointmentUID"),
                    SiteID = Text(booked, "Site"),
                    Date = dateTime[0],
                    StartTime = dateTime.Length > 1 ? dateTime[1] : null,
                    Duration = (int)decimal.Parse(Text(booked, "Duration") ?? "0", CultureInfo.InvariantCulture),
                    SessionName = Text(booked, "ClinicType"),
                    Status = Text(booked, "Status")
                };
                appointment.HolderList.Holders.Add(new Holder { LastName = Text(booked, "Clinician") });
                appointments.Appointments.Add(appointment);
            }
            return appointments;
        }

        /// <summary>
        /// The record's drug sensitivities are its allergies; the replies carry nothing for the
        /// other parts of the journal.
        /// </summary>
        public PatientJournal ParsePatientJournalXml(string response)
        {
            PatientJournal journal = new PatientJournal();
            foreach (XElement clinicalEvent in Load(response).Descendants("Event"))
            {
                string date = (clinicalEvent.Attribute("DateTime")?.Value ?? string.Empty).Split('T')[0];
                foreach (XElement sensitivity in clinicalEvent.Elements("DrugSensitivity").Elements().Where(item => item.Attribute("Name") != null))
                {
                    string details = sensitivity.Attribute("Details")?.Value;
                    journal.Allergies.Add(sensitivity.Attribute("Name").Value + (string.IsNullOrEmpty(details) ? string.Empty : " - " + details) + $" (Assigned: {date})");
                }
            }
            return journal;
        }

        private static string PatientId(XElement reply)
        {
            XElement id = reply?.Descendants("Identity").FirstOrDefault()?.Elements().FirstOrDefault();
            return id == null ? string.Empty : Utils.GetStringFromElement(id);
        }

        private static string Text(XElement parent, string name)
        {
            return parent.Element(name)?.Value;
        }

        /// <summary>
        /// The replies under one element, or null when the text is no XML.
        /// </summary>
        private static XElement Load(string response)
        {
            try
            {
                return XElement.Parse("<Replies>" + response + "</Replies>");
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
