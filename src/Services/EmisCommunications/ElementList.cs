#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class ElementList {
        private System.Collections.Generic.List<ConsultationElement> consultationElementsField;
        
        public ElementList() {
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute("ConsultationElement", Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public System.Collections.Generic.List<ConsultationElement> ConsultationElements {
            get {
                return this.consultationElementsField;
            }
            set {
                this.consultationElementsField = value;
            }
        }
    }

}
#endif
