#if WINDOWS
namespace ZalsaTor.Services.EmisCommunications
{
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
    public class DiaryList {
        
        private System.Collections.Generic.List<Diary> diariesField;
        
        public DiaryList() {
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute("Diary", Namespace="http://www.e-mis.com/emisopen/MedicalRecord")]
        public System.Collections.Generic.List<Diary> Diaries {
            get {
                return this.diariesField;
            }
            set {
                this.diariesField = value;
            }
        }
    }
}
#endif
