#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class ConsultationHeader {
        
        private string termField;
        
        public ConsultationHeader() {
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public string Term {
            get {
                return this.termField;
            }
            set {
                this.termField = value;
            }
        }
    }
}
#endif
