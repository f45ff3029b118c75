namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("storyText", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    public class StoryText {
        
        private LocalizedText[] localizedTextField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("localizedText")]
        public LocalizedText[] localizedText {
            get {
                return this.localizedTextField;
            }
            set {
                this.localizedTextField = value;
            }
        }
    }
}
