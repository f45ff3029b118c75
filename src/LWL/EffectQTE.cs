namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class EffectQTE : Effect {
        
        private string typeField;
        
        private string onSuccessField;
        
        private string onFailureField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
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

        public override string ToString()
        {
            return string.Format("[qte: type='{0}', onSuccess='{1}', onFailure='{2}']", type, onSuccess, onFailure);
        }
    }
}
