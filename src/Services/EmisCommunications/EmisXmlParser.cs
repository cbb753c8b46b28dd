/*
 * Deserializes EMIS XML strings into demographic, appointment, coded-record and patient-list
 * objects. Each method loads the text into an XmlDocument and binds the root element's namespace
 * to the "ns1" prefix. It then selects the wanted element by XPath and hands that node to an
 * XmlSerializer built with the node's namespace. The appointment and coded-record methods check
 * their input and catch every step, logging and returning null on failure. The demographic and
 * patient-list methods guard only the selection and deserialization.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ZalsaTor.Services.EmisCommunications
{
    public class EmisXmlParser
    {
        /// <summary>
        /// Shared static logger; the class holds no other state.
        /// </summary>
        private static readonly ILogger Log = Logger.GenLogger;

        public EmisXmlParser() { }

        /// <summary>
        /// Logs and returns null when selection or deserialization throws.
        /// </summary>
        public Registration ParsePatientDemographicXml(object demograhicRecord)
        {
            XmlDocument document = new XmlDocument();
            // The cast and LoadXml sit outside the try, so non-string or malformed input throws to
            // the caller.
            document.LoadXml((string)demograhicRecord);
            XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
            // The XPath below reads the document's namespace through the "ns1" prefix.
            manager.AddNamespace("ns1", document.DocumentElement.NamespaceURI);
            XmlNode xmlNode;
            Registration registration;
            try
            {
                // Selecting from the document node matches only the root element, so the root
                // itself must be RegistrationDetails in its own namespace.
                xmlNode = document.SelectSingleNode("ns1:RegistrationDetails", manager);
                XmlNodeReader reader = new XmlNodeReader(xmlNode);
                // The serializer's default namespace is the node's, so the root element name is
                // matched in that namespace.
                var xmlSerializer = new XmlSerializer(typeof(Registration), xmlNode.NamespaceURI);
                registration = (Registration)xmlSerializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                Log.Error("Patient Demographic Xml Parsing Exception=" + ex.ToString());
                registration = null;
            }

            return registration;
        }

        public PatientAppointments ParsePatientAppointmentsXml(object? appointmentsRecord)
        {
            // Rejects non-string, null, empty and whitespace-only input before parsing, with one
            // log line for all of them.
            if (appointmentsRecord is not string appointmentRecordString || string.IsNullOrWhiteSpace(appointmentRecordString))
            {
                Log.Error("Patient appointments record is not string or is null");
                return null;
            }

            var document = new XmlDocument();

            // Malformed XML is caught here and turned into null instead of an exception.
            try
            {
                document.LoadXml(appointmentRecordString);

            }
            catch (Exception ex)
            {
                Log.Error("GetPatientAppointments, LoadXml=" + ex.ToString());
                return null;
            }

            var manager = new XmlNamespaceManager(document.NameTable);
            // Guards the namespace lookup, since with no root element there is nothing to select.
            if (document.DocumentElement != null)
            {
                manager.AddNamespace("ns1", document.DocumentElement.NamespaceURI);
                try
                {
                    // As in the demographic parser, only a root element named
                    // RegistrationAppointmentRecord matches.
                    var appointmentRecord = document.SelectSingleNode("ns1:RegistrationAppointmentRecord", manager);
                    if (appointmentRecord == null)
                    {
                        Log.Error("Failed to read appointment record");
                        return null;
                    }

                    // The using declaration disposes the reader when the try block exits, on
                    // return or on exception.
                    using var reader = new XmlNodeReader(appointmentRecord);

                    var serializer = new XmlSerializer(typeof(PatientAppointments), appointmentRecord.NamespaceURI);
                    var result = serializer.Deserialize(reader) as PatientAppointments;
                    // A null result is logged but still returned, so callers get null either way.
                    if (result == null)
                    {
                        Log.Error("Failed to deserialize appointment record");
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Log.Error("PatientAppointments Xml Parsing Exception =" + ex.ToString());
                    return null;
                }
            }

            Log.Error("Failed to select single node: manager document element is null");
            return null;
        }
        
        /// <summary>
        /// Same flow as appointments, for the MedicalRecord element that CodedRecord maps.
        /// </summary>
        public CodedRecord ParseCodedRecordXml(object? codedRecordObject)
        {
            if (codedRecordObject is not string codedRecordString || string.IsNullOrWhiteSpace(codedRecordString))
            {
                Log.Error("CodedRecordObject is not string or is null");
                return null;
            }

            var document = new XmlDocument();

            try
            {
                document.LoadXml(codedRecordString);

            }
            catch (Exception ex)
            {
                Log.Error("GetPatientCodedRecord, LoadXml=" + ex.ToString());
                return null;
            }

            var manager = new XmlNamespaceManager(document.NameTable);
            if (document.DocumentElement != null)
            {
                manager.AddNamespace("ns1", document.DocumentElement.NamespaceURI);
                try
                {
                    // Only a root element named MedicalRecord matches.
                    var codedRecord = document.SelectSingleNode("ns1:MedicalRecord", manager);
                    if (codedRecord == null)
                    {
                        Log.Error("Failed to read patient coded record");
                        return null;
                    }

                    using var reader = new XmlNodeReader(codedRecord);

                    var serializer = new XmlSerializer(typeof(CodedRecord), codedRecord.NamespaceURI);
                    var result = serializer.Deserialize(reader) as CodedRecord;
                    if (result == null)
                    {
                        Log.Error("Failed to deserialize coded patient record");
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    Log.Error("PatientCodedRecord Xml Parsing Exception =" + ex.ToString());
                    return null;
                }
            }

            Log.Error("Failed to select single node: manager document element is null");
            return null;
        }

        /// <summary>
        /// Appends each deserialized match to the list passed in and returns that same list, so
        /// patients already in it are kept.
        /// </summary>
        public List<Patient> ParsePatientsXml(List<Patient> patients, object matches)
        {
            XmlDocument document = new XmlDocument();
            // The cast and LoadXml are outside the try, so non-string or malformed input throws to
            // the caller instead of returning the list.
            document.LoadXml((string)matches);
            XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
            manager.AddNamespace("ns1", document.DocumentElement.NamespaceURI);
            try
            {
                // Each match is a RegistrationDetails element, at any depth under the root. Any
                // error stops the loop and leaves patients added so far in the list.
                foreach (XmlNode xmlNode in document.SelectNodes("//ns1:RegistrationDetails", manager))
                {
                    XmlNodeReader reader = new XmlNodeReader(xmlNode);
                    // A new serializer is built for each match, from that node's namespace.
                    var xmlSerializer = new XmlSerializer(typeof(Patient), xmlNode.NamespaceURI);
                    patients.Add((Patient)xmlSerializer.Deserialize(reader));
                }
            }
            catch (Exception ex)
            {
                // The log text marks this exception as expected for a new GARRADEX number, so it is
                // logged rather than surfaced.
                Log.Error("GetMatchedPatients Deserialise Xml Parsing Exception (Expected when New GARRADEX Number given)=" + ex.ToString());
            }


            return patients;
        }

    }
}
