/*
 * Carries one patient's details as plain settable properties: an identifier, name parts, date of
 * birth, four telephone numbers and a nested TPPAddress. Every value is stored exactly as
 * assigned, with no parsing, trimming or checks, so callers decide the formats and what an empty
 * value means. Only the address is set up by the constructor; every string property starts as
 * null.
 */
namespace ZalsaTor.Services.TPPCommunications
{
    // This class is used to processes the patient record returned from the server

    public class TPPPatientRecord
    {
        private string _garradexId;
        private string _Title;
        private string _FirstName;
        private string _MiddleNames;
        private string _Surname;
        private string _KnownAs;
        /// <summary>
        /// Kept as a string rather than a date type, so any text is accepted and no date format is
        /// enforced here.
        /// </summary>
        private string _DateOfBirth;
        private string _HomeTelephone;
        private string _WorkTelephone;
        private string _MobileTelephone;
        private string _AlternateTelephone;
        private TPPAddress _address;

        /// <summary>
        /// Creates the address object up front so that address is non-null on a new record; a later
        /// set can still replace it, with null included.
        /// </summary>
        public TPPPatientRecord()
        {
            this.address = new TPPAddress();
        }

        /// <summary>
        /// The identifier is held as text and is not parsed or validated.
        /// </summary>
        public string garradexId
        {
            get { return _garradexId; }
            set { _garradexId = value; }
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        public string FirstName
        {
            get { return _FirstName;}
            set { _FirstName = value;}
        }

        public string MiddleNames
        {
            get { return _MiddleNames; }
            set { _MiddleNames = value; }
        }

        public string Surname
        {
            get { return _Surname;}
            set { _Surname = value;}
        }

        public string KnownAs
        {
            get { return _KnownAs;}
            set { _KnownAs = value;}
        }

        public string DateOfBirth
        {
            get { return _DateOfBirth;}
            set { _DateOfBirth = value;}
        }

        public string HomeTelephone
        {
            get { return _HomeTelephone;}
            set { _HomeTelephone = value;}
        }

        public string WorkTelephone
        {
            get { return _WorkTelephone;}
            set { _WorkTelephone = value;}
        }

        public string MobileTelephone
        {
            get { return _MobileTelephone;}
            set { _MobileTelephone = value;}
        }

        public string AlternateTelephone
        {
            get { return _AlternateTelephone;}
            set { _AlternateTelephone = value;}
        }

        public TPPAddress address
        {
            get { return _address;}
            set { _address = value;}
        }
    }
}
