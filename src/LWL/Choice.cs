namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class Choice {
        
        private LocalizedTextRef titleField;
        
        private LocalizedTextRef descriptionField;
        
        private Effect[] effectsField;
        
        private Icon iconField;
        
        private string conditionField;

        private string titleText;

        private string descriptionText;
        
        public Choice() {
            this.iconField = Icon.Generic;
        }
        
        /// <remarks/>
        public LocalizedTextRef title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        public LocalizedTextRef description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("goto", typeof(EffectGoto), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("qte", typeof(EffectQTE), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("minigame", typeof(EffectMinigame), IsNullable=false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("execute", typeof(EffectExecute), IsNullable=false)]
        public Effect[] effects {
            get {
                return this.effectsField;
            }
            set {
                this.effectsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(Icon.Generic)]
        public Icon icon {
            get {
                return this.iconField;
            }
            set {
                this.iconField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string condition {
            get {
                return this.conditionField;
            }
            set {
                this.conditionField = value;
            }
        }

        /// <summary>
        /// Title shown for the choice: the text set in code, else the localized story text.
        /// </summary>
        [XmlIgnore]
        public string Title {
            get {
                if (titleText == null && titleField != null) {
                    return titleField.GetString();
                }
                return titleText;
            }
            set {
                titleText = value;
            }
        }

        /// <summary>
        /// Description shown for the choice: the text set in code, else the localized story text.
        /// </summary>
        [XmlIgnore]
        public string Description {
            get {
                if (descriptionText == null && descriptionField != null) {
                    return descriptionField.GetString();
                }
                return descriptionText;
            }
            set {
                descriptionText = value;
            }
        }

        public override string ToString()
        {
            return string.Format("[choice: icon='{0}', condition='{1}']", icon, condition);
        }
    }
}
