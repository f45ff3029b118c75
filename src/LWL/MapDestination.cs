namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class MapDestination {
        
        private Effect[] effectsField;
        
        private string locationField;
        
        private MapIcon iconField;
        
        private string conditionsField;
        
        public MapDestination() {
            this.iconField = MapIcon.MainQuest;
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
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="token")]
        public string location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(MapIcon.MainQuest)]
        public MapIcon icon {
            get {
                return this.iconField;
            }
            set {
                this.iconField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string conditions {
            get {
                return this.conditionsField;
            }
            set {
                this.conditionsField = value;
            }
        }

        /// <summary>
        /// The location the player really reaches when choosing this destination: the location of the
        /// node its first valid goto leads to, when that node has one; the destination location otherwise.
        /// </summary>
        public string GetTrueLocation()
        {
            string nodeId = Effect.FindFirstValidGoto(effects);
            if (nodeId != null)
            {
                Node node = LWApplication.GetInstance().CurrentStory.nodeMap[nodeId];
                if (!string.IsNullOrEmpty(node.location))
                {
                    return node.location;
                }
            }
            return location;
        }

        public override string ToString()
        {
            return string.Format("[destination: location='{0}', icon='{1}', conditions='{2}']", location, icon, conditions);
        }
    }
}
