#if WINDOWS
using ZalsaTor.Services.GARRADEXCommunicationsBase;
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class Diary {
        
        private string dBIDField;
        
        private string refIDField;
        
        private string gUIDField;
        
        private int fileStatusField;
        
        private string assignedDateField;
        
        private int datePartField;
        
        private string assignedTimeField;
        
        private IdentificationCode authorIDField;
        
        private OriginalAuthor originalAuthorField;
        
        private string displayTermField;
        
        private int policyIDField;
        
        private MedicalCode codeField;
        
        private MedicalCode termIDField;
        
        public Diary() {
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
        public string AssignedTime {
            get {
                return this.assignedTimeField;
            }
            set {
                this.assignedTimeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public IdentificationCode AuthorID {
            get {
                return this.authorIDField;
            }
            set {
                this.authorIDField = value;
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
        public string DisplayTerm {
            get {
                return this.displayTermField;
            }
            set {
                this.displayTermField = value;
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
        public MedicalCode Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public MedicalCode TermID {
            get {
                return this.termIDField;
            }
            set {
                this.termIDField = value;
            }
        }
    }
}
#endif
