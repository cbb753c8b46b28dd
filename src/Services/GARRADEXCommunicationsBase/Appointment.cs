/*
 * Plain data holders for appointments, categories and coded patient records, plus a factory that
 * turns provider names into INHSComms clients. The data classes only store values. Some
 * constructors create their nested objects up front so a new instance can be filled without null
 * checks; other reference members start null. CommsFactory.Create passes each provider name
 * through GetGARRADEXComms and wraps the resulting clients in one GARRADEXDispatch.
 * ConcreteCommsFactory supplies the mapping from name to client.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZalsaTor.Interfaces;

namespace ZalsaTor.Services.GARRADEXCommunicationsBase
{
    /// <summary>
    /// Holds one appointment slot as raw values. Date and StartTime are plain strings that are
    /// never parsed or checked here, so their format is whatever the code filling them uses.
    /// ExcludeFromCodeCoverage keeps this and the other property-only classes out of coverage
    /// reports.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Appointment
    {
        private string slotID;
        private string siteID;
        private string date;
        private string startTime;
        private int duration;
        private string notes;
        private string reason;
        private string sessionName;
        private string sessionDBID;
        private HolderList holderList;
        private string status;
        private SlotType slotType;

        /// <summary>
        /// HolderList and SlotType are created here, so a new Appointment never starts with null
        /// for them. The strings start null and Duration starts at 0. A setter can still assign
        /// null afterwards.
        /// </summary>
        public Appointment()
        {
            HolderList = new HolderList();
            SlotType = new SlotType();
        }

        public string SlotID
        {
            get { return slotID; }
            set { slotID = value; }
        }

        public string SiteID
        {
            get { return siteID; }
            set { siteID = value; }
        }

        public string Date
        {
            get { return date; }
            set { date = value; }
        }

        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public string Reason
        {
            get { return reason; }
            set { reason = value; }
        }

        public string SessionName
        {
            get { return sessionName; }
            set { sessionName = value; }
        }

        public string SessionDBID
        {
            get { return sessionDBID; }
            set { sessionDBID = value; }
        }

        public HolderList HolderList
        {
            get { return holderList; }
            set { holderList = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        public SlotType SlotType
        {
            get { return slotType; }
            set { slotType = value; }
        }
    }

    /// <summary>
    /// All five identifiers and text fields are unvalidated strings, and a new Category has every
    /// one of them null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Category
    {
        private string dbid;
        private string refID;
        private string guid;
        private string mnemonic;
        private string description;

        public Category()
        { }

        public string DBID
        {
            get { return dbid; }
            set { dbid = value; }
        }

        public string RefID
        {
            get { return refID; }
            set { refID = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public string Mnemonic
        {
            get { return mnemonic; }
            set { mnemonic = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

    /// <summary>
    /// Gathers one patient's coded data into six list wrappers alongside the patient identifier.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CodedRecord
    {
        private string patientID;
        private EventList eventList;
        private ConsultationList consultationList;
        private DiaryList diaryList;
        private PeopleList peopleList;
        private LocationList locationList;
        private LocationTypeList locationTypeList;

        /// <summary>
        /// Every list wrapper is created empty here, so code can add to, for example,
        /// DiaryList.Diaries straight away. PatientID stays null until set.
        /// </summary>
        public CodedRecord()
        {
            EventList = new EventList();
            ConsultationList = new ConsultationList();
            DiaryList = new DiaryList();
            PeopleList = new PeopleList();
            LocationList = new LocationList();
            LocationTypeList = new LocationTypeList();

        }
        
        public string PatientID
        {
            get { return patientID; }
            set { patientID = value; }
        }

        public EventList EventList
        {
            get { return eventList; }
            set { eventList = value; }
        }

        public ConsultationList ConsultationList
        {
            get { return consultationList; }
            set { consultationList = value; }
        }

        public DiaryList DiaryList
        {
            get { return diaryList; }
            set { diaryList = value; }
        }

        public PeopleList PeopleList
        {
            get { return peopleList; }
            set { peopleList = value; }
        }

        public LocationList LocationList
        {
            get { return locationList; }
            set { locationList = value; }
        }

        public LocationTypeList LocationTypeList
        {
            get { return locationTypeList; }
            set { locationTypeList = value; }
        }
    }

    /// <summary>
    /// How App reaches the GP system: Dispatch hands out one INHSComms for all the systems named.
    /// </summary>
    public enum GARRADEXCommChannel
    {
        Dispatch
    }

    /// <summary>
    /// Subclasses decide how one provider name becomes an INHSComms client. Create applies that
    /// mapping to every name and hands the results to GARRADEXDispatch.
    /// </summary>
    public abstract class CommsFactory
    {
        public abstract INHSComms GetGARRADEXComms(string GARRADEXProvider);

        /// <summary>
        /// Select is lazy, so it is ToList that calls GetGARRADEXComms for each name, in order,
        /// before the dispatch is built. If any name throws, no dispatch is created. A null
        /// GARRADEXProviders makes Select throw ArgumentNullException, and an empty one gives a
        /// dispatch over an empty list. Duplicate names are mapped once per occurrence.
        /// </summary>
        public INHSComms Create(GARRADEXCommChannel channel, IEnumerable<string> GARRADEXProviders)
        {
            return new GARRADEXDispatch(GARRADEXProviders.Select(GetGARRADEXComms).ToList());
        }
    }

    public class ConcreteCommsFactory : CommsFactory
    {
        /// <summary>
        /// Matching uses ==, so it is exact and case-sensitive. "EMIS" and "TPP" each get a new
        /// client on every call. "emis", " TPP", null or any other value reaches the
        /// ArgumentException, whose ParamName is "GARRADEXProvider".
        /// </summary>
        public override INHSComms GetGARRADEXComms(string GARRADEXProvider)
        {
            if (GARRADEXProvider == "EMIS") { return new EmisCommunications.EmisComms(); }
            else if (GARRADEXProvider == "TPP") { return new TPPCommunications.TPPComms(); }
            else
            {
                throw new ArgumentException("Unknown GARRADEXService specified in GARRADEXComms Factory", nameof(GARRADEXProvider));
            }
        }
    }

    /// <summary>
    /// Unlike Appointment and CodedRecord, this constructor creates nothing. UserID, LocationID,
    /// LocationTypeID, OriginalAuthor and ElementList are therefore null on a new instance and must
    /// be assigned before their members are read. The ints start at 0 and PfsVisible starts false.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Consultation
    {
        private string dbid;
        private string refID;
        private string guid;
        private int fileStatus;
        private string assignedDate;
        private int datePart;
        private IdentificationCode userID;
        private IdentificationCode locationID;
        private IdentificationCode locationTypeID;
        private int duration;
        private int travelTime;
        private int policyID;
        private OriginalAuthor originalAuthor;
        private ElementList elementList;
        private bool pfsVisible;

        public Consultation()
        { }

        public string DBID
        {
            get { return dbid; }
            set { dbid = value; }
        }

        public string RefID
        {
            get { return refID; }
            set { refID = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public int FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value; }
        }

        public string AssignedDate
        {
            get { return assignedDate; }
            set { assignedDate = value; }
        }

        public int DatePart
        {
            get { return datePart; }
            set { datePart = value; }
        }

        public IdentificationCode UserID
        {
            get { return userID; }
            set { userID = value; }
        }
        public IdentificationCode LocationID
        {
            get { return locationID; }
            set { locationID = value; }
        }
        public IdentificationCode LocationTypeID
        {
            get { return locationTypeID; }
            set { locationTypeID = value; }
        }

        public int Duration
        {
            get { return duration; }
            set { duration = value; }
        }
        public int TravelTime
        {
            get { return travelTime; }
            set { travelTime = value; }
        }
        public int PolicyID
        {
            get { return policyID; }
            set { policyID = value; }
        }
        public OriginalAuthor OriginalAuthor
        {
            get { return originalAuthor; }
            set { originalAuthor = value; }
        }
        public ElementList ElementList
        {
            get { return elementList; }
            set { elementList = value; }
        }

        public bool PfsVisible
        {
            get { return pfsVisible; }
            set { pfsVisible = value; }
        }
    }
    
    /// <summary>
    /// One entry in a consultation's ElementList. It holds a Header and an Event reference, both
    /// null until set. DisplayOrder is only stored; nothing here sorts by it.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConsultationElement
    {
        private int fileStatus;
        private int displayOrder;
        private int problemSection;
        private ConsultationHeader header;
        /// <summary>
        /// The field is named evnt because event is a C# keyword; the public property is still
        /// called Event.
        /// </summary>
        private Event evnt;

        public ConsultationElement()
        { }

        public int FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value; }
        }

        public int DisplayOrder
        {
            get { return displayOrder; }
            set { displayOrder = value; }
        }

        public int ProblemSection
        {
            get { return problemSection; }
            set { problemSection = value; }
        }

        public ConsultationHeader Header
        {
            get { return header; }
            set { header = value; }
        }

        public Event Event
        {
            get { return evnt; }
            set { evnt = value; }
        }
    }
    
    [ExcludeFromCodeCoverage]
    public class ConsultationHeader
    {
        private string term;
        public ConsultationHeader()
        { }
        public string Term
        {
            get { return term; }
            set { term = value; }
        }
    }
    
    /// <summary>
    /// Starts with an empty list, but the setter accepts any value, including null.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ConsultationList
    {
        private List<Consultation> consultations;

        public ConsultationList()
        {
            Consultations = new List<Consultation>();
        }

        public List<Consultation> Consultations
        {
            get { return consultations; }
            set { consultations = value; }
        }
    }

    /// <summary>
    /// A diary entry. AssignedDate and AssignedTime are separate, unparsed strings. AuthorID,
    /// OriginalAuthor, Code and TermID start null because the constructor sets nothing.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Diary
    {
        private string dbid;
        private string refID;
        private string guid;
        private int fileStatus;
        private string assignedDate;
        private int datePart;
        private string assignedTime;
        private IdentificationCode authorID;
        private OriginalAuthor originalAuthor;
        private string displayTerm;
        private int policyID;
        private MedicalCode code;
        private MedicalCode termID;

        public Diary()
        { }

        public string DBID
        {
            get { return dbid; }
            set { dbid = value; }
        }

        public string RefID
        {
            get { return refID; }
            set { refID = value; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public int FileStatus
        {
            get { return fileStatus; }
            set { fileStatus = value; }
        }

        public string AssignedDate
        {
            get { return assignedDate; }
            set { assignedDate = value; }
        }

        public int DatePart
        {
            get { return datePart; }
            set { datePart = value; }
        }

        public string AssignedTime
        {
            get { return assignedTime; }
            set { assignedTime = value; }
        }

        public IdentificationCode AuthorID
        {
            get { return authorID; }
            set { authorID = value; }
        }

        public OriginalAuthor OriginalAuthor
        {
            get { return originalAuthor; }
            set { originalAuthor = value; }
        }

        public string DisplayTerm
        {
            get { return displayTerm; }
            set { displayTerm = value; }
        }

        public int PolicyID
        {
            get { return policyID; }
            set { policyID = value; }
        }
        public MedicalCode Code
        {
            get { return code; }
            set { code = value; }
        }

        public MedicalCode TermID
        {
            get { return termID; }
            set { termID = value; }
        }
    }

    [ExcludeFromCodeCoverage]
    public class DiaryList
    {
        private List<Diary> diaries;


        public DiaryList()
        {
            // The [] collection expression builds an empty List<Diary>, the same result as new
            // List<Diary>() in the other list wrappers.
            Diaries = [];
        }

        public List<Diary> Diaries
        {
            get { return diaries; }
            set { diaries = value; }
        }

    }

    [ExcludeFromCodeCoverage]
    public class ElementList
    {
        private List<ConsultationElement> consultationElements;

        /// <summary>
        /// A new Consultation has no ElementList at all, so this empty list exists only once an
        /// ElementList has been created and assigned to it.
        /// </summary>
        public ElementList()
        {
            ConsultationElements = new List<ConsultationElement>();
        }

        public List<ConsultationElement> ConsultationElements
        {
            get { return consultationElements; }
            set { consultationElements = value; }
        }
    }
}
