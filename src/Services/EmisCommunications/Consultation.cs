#if WINDOWS
using ZalsaTor.Services.GARRADEXCommunicationsBase;
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class Consultation {
        private string dBIDField;
        
        private string refIDField;
        
        private string gUIDField;
        
        private int fileStatusField;
        
        private string assignedDateField;
        
        private int datePartField;
        
        private IdentificationCode userIDField;
        
        private IdentificationCode locationIDField;
        
        private IdentificationCode locationTypeIDField;
        
        private int durationField;
        
        private int travelTimeField;
        
        private int policyIDField;
        
        private OriginalAuthor originalAuthorField;
        
        private ElementList elementListField;
        
        private bool pfsVisibleField;
        
        public Consultation() {
        }

        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public string DBID {
            get {
                return this.dBIDField;
            }
            set {
                this.dBIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public string RefID {
            get {
                return this.refIDField;
            }
            set {
                this.refIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public string GUID {
            get {
                return this.gUIDField;
            }
            set {
                this.gUIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int FileStatus {
            get {
                return this.fileStatusField;
            }
            set {
                this.fileStatusField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public string AssignedDate {
            get {
                return this.assignedDateField;
            }
            set {
                this.assignedDateField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int DatePart {
            get {
                return this.datePartField;
            }
            set {
                this.datePartField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public IdentificationCode UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public IdentificationCode LocationID {
            get {
                return this.locationIDField;
            }
            set {
                this.locationIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public IdentificationCode LocationTypeID {
            get {
                return this.locationTypeIDField;
            }
            set {
                this.locationTypeIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int Duration {
            get {
                return this.durationField;
            }
            set {
                this.durationField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int TravelTime {
            get {
                return this.travelTimeField;
            }
            set {
                this.travelTimeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int PolicyID {
            get {
                return this.policyIDField;
            }
            set {
                this.policyIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public OriginalAuthor OriginalAuthor {
            get {
                return this.originalAuthorField;
            }
            set {
                this.originalAuthorField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public ElementList ElementList {
            get {
                return this.elementListField;
            }
            set {
                this.elementListField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public bool PfsVisible {
            get {
                return this.pfsVisibleField;
            }
            set {
                this.pfsVisibleField = value;
            }
        }
    }
}
#endif
