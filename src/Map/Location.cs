namespace MapSchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class Location {
        
        private string idField;
        
        private string vendorField;
        
        private Meditation meditationField;
        
        private HideWhenUnvisited hideWhenUnvisitedField;
        
        private string valueField;
        
        public Location() {
            this.meditationField = Meditation.Disallowed;
            this.hideWhenUnvisitedField = HideWhenUnvisited.No;
        }
        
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string vendor {
            get {
                return this.vendorField;
            }
            set {
                this.vendorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(Meditation.Disallowed)]
        public Meditation meditation {
            get {
                return this.meditationField;
            }
            set {
                this.meditationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(HideWhenUnvisited.No)]
        public HideWhenUnvisited hideWhenUnvisited {
            get {
                return this.hideWhenUnvisitedField;
            }
            set {
                this.hideWhenUnvisitedField = value;
            }
        }
        
        /// <remarks>The location description, shown on the map.</remarks>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
