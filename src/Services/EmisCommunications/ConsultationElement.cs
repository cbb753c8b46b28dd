#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class ConsultationElement {
        private int fileStatusField;
        
        private int displayOrderField;
        
        private int problemSectionField;
        
        private ConsultationHeader headerField;
        
        private Event eventField;
        
        public ConsultationElement() {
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
        public int DisplayOrder {
            get {
                return this.displayOrderField;
            }
            set {
                this.displayOrderField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public int ProblemSection {
            get {
                return this.problemSectionField;
            }
            set {
                this.problemSectionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public ConsultationHeader Header {
            get {
                return this.headerField;
            }
            set {
                this.headerField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public Event Event {
            get {
                return this.eventField;
            }
            set {
                this.eventField = value;
            }
        }
    }
}
#endif
