namespace QuestSchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("quests", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    public class Quests {
        
        private QuestObjective[] objectivesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("quest", IsNullable=false)]
        public QuestObjective[] objectives {
            get {
                return this.objectivesField;
            }
            set {
                this.objectivesField = value;
            }
        }

        public string GetQuestObjective(string id)
        {
            foreach(var obj in objectives)
            {
                var ids = obj.id.Split(' ');
                foreach(var id2 in ids)
                {
                    if (id2 == id) return obj.description;
                }
            }

            return null;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class QuestObjective {
        
        private string descriptionField;
        
        private string idField;
        
        /// <remarks/>
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
