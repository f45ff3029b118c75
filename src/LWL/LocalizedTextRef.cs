namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class LocalizedTextRef {
        
        private string idField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        /// <summary>
        /// The referenced text, in the language of the loaded story localization.
        /// </summary>
        public string GetString()
        {
            return LWApplication.GetInstance().CurrentStoryLocalizedText[id];
        }

        public override string ToString()
        {
            return string.Format("[localizedText: id='{0}']", id);
        }
    }
}
