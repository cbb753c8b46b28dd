#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    public class CurrentStatus {
        
        private Code codeField;
        
        public CurrentStatus() {
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public Code Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
    }
}
#endif
