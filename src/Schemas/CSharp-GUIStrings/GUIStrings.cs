namespace GUIStringsSchema {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("guiStrings", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    public class GUIStrings {
        
        [System.Xml.Serialization.XmlAttributeAttribute("schemaLocation", Namespace="http://www.w3.org/2001/XMLSchema-instance")]
        public string xsiSchemaLocation = "http://www.pririlio.it/LoneWolf ../Schemas/GUIStringsSchema.xml";
        
        private LocalizedString[] localizedStringsField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("localizedString", IsNullable=false)]
        public LocalizedString[] localizedStrings {
            get {
                return this.localizedStringsField;
            }
            set {
                this.localizedStringsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class LocalizedString {
        
        private string keyField;
        
        private string valueField;

        public LocalizedString()
        {
        }
        
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
