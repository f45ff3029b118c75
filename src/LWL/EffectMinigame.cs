namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class EffectMinigame : Effect {
        
        private MinigameSession sessionField;
        
        /// <remarks/>
        public MinigameSession session {
            get {
                return this.sessionField;
            }
            set {
                this.sessionField = value;
            }
        }

        public override string ToString()
        {
            return string.Format("[minigame: type='{0}', descriptor='{1}']", session.type, session.descriptor);
        }
    }
}
