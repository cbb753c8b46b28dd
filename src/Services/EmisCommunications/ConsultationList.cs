#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class ConsultationList {
        
        private System.Collections.Generic.List<Consultation> consultationsField;
        
        public ConsultationList() {
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute("Consultation", Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public System.Collections.Generic.List<Consultation> Consultations {
            get {
                return this.consultationsField;
            }
            set {
                this.consultationsField = value;
            }
        }
    }
}
#endif
