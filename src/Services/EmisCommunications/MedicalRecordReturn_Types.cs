/*
 * Defines the types that XmlSerializer fills from the EMIS MedicalRecord XML: an event with its
 * codes, authors and values, a holder with name parts, lists that wrap repeated events and
 * holders, and a shared three-part identification code. Every type and element is bound to the
 * MedicalRecord namespace URI. Each property is a plain get/set over a private field, so
 * deserialization only copies element text into fields. Elements with unknown names or in another
 * namespace are skipped by the serializer rather than causing a failure.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using ZalsaTor.Services.GARRADEXCommunicationsBase;

namespace ZalsaTor.Services.EmisCommunications
{
    /// <summary>
    /// Maps one Event element; each property reads the child element with the same name in the
    /// MedicalRecord namespace.
    /// </summary>
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    [ExcludeFromCodeCoverage]
    public class Event
    {

        /// <summary>
        /// Identifiers are kept as strings, so their text is stored as read, with no numeric
        /// parsing.
        /// </summary>
        private string dBIDField;

        private string refIDField;

        private string gUIDField;

        /// <summary>
        /// Fields typed int need numeric text in the XML; a non-numeric value makes the whole
        /// Deserialize call throw.
        /// </summary>
        private int fileStatusField;

        /// <summary>
        /// The date and time stay as raw strings, and no date format is checked here.
        /// </summary>
        private string assignedDateField;

        /// <summary>
        /// DatePart, PolicyID, Abnormal and EventType are also plain ints, left at 0 when their
        /// elements are missing.
        /// </summary>
        private int datePartField;

        private string assignedTimeField;

        /// <summary>
        /// Child objects stay null when their element is absent, so code reading AuthorID,
        /// OriginalAuthor, Code, TermID or NumericValue must expect null.
        /// </summary>
        private IdentificationCode authorIDField;

        private OriginalAuthor originalAuthorField;

        private string displayTermField;

        private string descriptiveTextField;

        private int policyIDField;

        private MedicalCode codeField;

        private MedicalCode termIDField;

        /// <summary>
        /// This is the only nullable number: a missing GroupID element leaves null, while a missing
        /// int element leaves 0.
        /// </summary>
        private int? groupIDField;

        private NumericValue numericValueField;

        private int abnormalField;

        private int eventTypeField;

        /// <summary>
        /// With no name in the attribute, the element name is the property name, here DBID.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DBID
        {
            get
            {
                return this.dBIDField;
            }
            set
            {
                this.dBIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string RefID
        {
            get
            {
                return this.refIDField;
            }
            set
            {
                this.refIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string GUID
        {
            get
            {
                return this.gUIDField;
            }
            set
            {
                this.gUIDField = value;
            }
        }

        /// <summary>
        /// A missing FileStatus element leaves 0, which cannot be told apart from an explicit 0.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int FileStatus
        {
            get
            {
                return this.fileStatusField;
            }
            set
            {
                this.fileStatusField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string AssignedDate
        {
            get
            {
                return this.assignedDateField;
            }
            set
            {
                this.assignedDateField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int DatePart
        {
            get
            {
                return this.datePartField;
            }
            set
            {
                this.datePartField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string AssignedTime
        {
            get
            {
                return this.assignedTimeField;
            }
            set
            {
                this.assignedTimeField = value;
            }
        }

        /// <summary>
        /// AuthorID reuses IdentificationCode, so it reads the same DBID, RefID and GUID children.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public IdentificationCode AuthorID
        {
            get
            {
                return this.authorIDField;
            }
            set
            {
                this.authorIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public OriginalAuthor OriginalAuthor
        {
            get
            {
                return this.originalAuthorField;
            }
            set
            {
                this.originalAuthorField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DisplayTerm
        {
            get
            {
                return this.displayTermField;
            }
            set
            {
                this.displayTermField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DescriptiveText
        {
            get
            {
                return this.descriptiveTextField;
            }
            set
            {
                this.descriptiveTextField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int PolicyID
        {
            get
            {
                return this.policyIDField;
            }
            set
            {
                this.policyIDField = value;
            }
        }

        /// <summary>
        /// Code and TermID share the MedicalCode type but read different element names.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public MedicalCode Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public MedicalCode TermID
        {
            get
            {
                return this.termIDField;
            }
            set
            {
                this.termIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int? GroupID
        {
            get
            {
                return this.groupIDField;
            }
            set
            {
                this.groupIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public NumericValue NumericValue
        {
            get
            {
                return this.numericValueField;
            }
            set
            {
                this.numericValueField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int Abnormal
        {
            get
            {
                return this.abnormalField;
            }
            set
            {
                this.abnormalField = value;
            }
        }

        /// <summary>
        /// EventType is read as a bare int; this type gives its values no names.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public int EventType
        {
            get
            {
                return this.eventTypeField;
            }
            set
            {
                this.eventTypeField = value;
            }
        }
    }

    /// <summary>
    /// Event elements repeat directly inside EventList with no extra wrapper, because XmlElement on
    /// a list flattens it; their XML order is kept in the list.
    /// </summary>
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    [ExcludeFromCodeCoverage]
    public class EventList
    {

        private System.Collections.Generic.List<Event> eventsField;

        [XmlElement("Event", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public System.Collections.Generic.List<Event> Events
        {
            get
            {
                return this.eventsField;
            }
            set
            {
                this.eventsField = value;
            }
        }
    }

    /// <summary>
    /// Maps one Holder element: two identifiers and the name parts, all read as text.
    /// </summary>
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    [ExcludeFromCodeCoverage]
    public class Holder
    {

        private string dBIDField;

        private string refIDField;

        /// <summary>
        /// Name parts are plain strings and stay null when their elements are missing.
        /// </summary>
        private string titleField;

        private string firstNamesField;

        private string lastNameField;

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DBID
        {
            get
            {
                return this.dBIDField;
            }
            set
            {
                this.dBIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string RefID
        {
            get
            {
                return this.refIDField;
            }
            set
            {
                this.refIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string Title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        /// <summary>
        /// FirstNames is a single string, so several given names arrive as one text value.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string FirstNames
        {
            get
            {
                return this.firstNamesField;
            }
            set
            {
                this.firstNamesField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string LastName
        {
            get
            {
                return this.lastNameField;
            }
            set
            {
                this.lastNameField = value;
            }
        }
    }

    /// <summary>
    /// Uses the same flattened-list pattern as EventList, for repeated Holder elements.
    /// </summary>
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    [ExcludeFromCodeCoverage]
    public class HolderList
    {

        private System.Collections.Generic.List<Holder> holdersField;

        [XmlElement("Holder", Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public System.Collections.Generic.List<Holder> Holders
        {
            get
            {
                return this.holdersField;
            }
            set
            {
                this.holdersField = value;
            }
        }
    }

    /// <summary>
    /// Three text identifiers, reused by Event.AuthorID.
    /// </summary>
    [XmlType(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
    [ExcludeFromCodeCoverage]
    public class IdentificationCode
    {

        private string dBIDField;

        private string refIDField;

        private string gUIDField;

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DBID
        {
            get
            {
                return this.dBIDField;
            }
            set
            {
                this.dBIDField = value;
            }
        }

        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string RefID
        {
            get
            {
                return this.refIDField;
            }
            set
            {
                this.refIDField = value;
            }
        }

        /// <summary>
        /// GUID stays a string and is not parsed into System.Guid, so any text is accepted.
        /// </summary>
        [XmlElement(Namespace = "http://www.e-mis.com/emisopen/MedicalRecord")]
        public string GUID
        {
            get
            {
                return this.gUIDField;
            }
            set
            {
                this.gUIDField = value;
            }
        }
    }
}
