namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class TitlePage {
        
        private LocalizedTextRef localizedTextField;
        
        /// <remarks/>
        public LocalizedTextRef localizedText {
            get {
                return this.localizedTextField;
            }
            set {
                this.localizedTextField = value;
            }
        }

        /// <summary>
        /// The title text, localized.
        /// </summary>
        [XmlIgnore]
        public string Value {
            get {
                return this.localizedTextField.GetString();
            }
        }
    }
}
