namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class MinigameSession {
        
        private MinigameType typeField;
        
        private string descriptorField;
        
        private string onSuccessField;
        
        private string onFailureField;

        // Runtime state of the session being played (not part of the story)
        [XmlIgnore]
        public string nodeId;

        [XmlIgnore]
        public bool isLaunchedFromMultiChoice;

        [XmlIgnore]
        public bool isWon;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MinigameType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string descriptor {
            get {
                return this.descriptorField;
            }
            set {
                this.descriptorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string onSuccess {
            get {
                return this.onSuccessField;
            }
            set {
                this.onSuccessField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="normalizedString")]
        public string onFailure {
            get {
                return this.onFailureField;
            }
            set {
                this.onFailureField = value;
            }
        }
    }
}
