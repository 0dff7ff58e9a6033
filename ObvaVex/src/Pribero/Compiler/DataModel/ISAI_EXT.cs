namespace Pribero.Compiler.DataModel {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pribero.com/pco_os/isai/ixml")]
    public class ISAI_EXT {
        private ISAI_ExtFileItemT[] eField;
        
        private string extNrField;
        
        private string extStrLenField;
        
        [System.Xml.Serialization.XmlElementAttribute("e", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ISAI_ExtFileItemT[] e {
            get {
                return this.eField;
            }
            set {
                this.eField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
        public string extNr {
            get {
                return this.extNrField;
            }
            set {
                this.extNrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="nonNegativeInteger")]
        public string extStrLen {
            get {
                return this.extStrLenField;
            }
            set {
                this.extStrLenField = value;
            }
        }
    }
}
