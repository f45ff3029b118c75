namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EffectGoto))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EffectExecute))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EffectQTE))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EffectMinigame))]
    public abstract class Effect {
        
        private string conditionField;
        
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

        public bool IsConditionMet()
        {
            return ScriptEvaluator.GetInstance().EvaluateCondition(condition);
        }

        /// <summary>
        /// Applies the effect, if it is an immediate one (script or jump). Returns the node to jump to, or null.
        /// </summary>
        protected virtual string EvalImmediate()
        {
            return null;
        }

        /// <summary>
        /// Evaluates in order the immediate effects whose condition holds, up to the first valid goto.
        /// Returns the destination node of that goto, or null if there is none.
        /// </summary>
        public static string EvalImmediateEffects(Effect[] effects)
        {
            if (effects == null)
            {
                return null;
            }

            foreach (Effect e in effects)
            {
                if (e.IsConditionMet())
                {
                    string destination = e.EvalImmediate();
                    if (destination != null)
                    {
                        return destination;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the destination node of the first goto whose condition holds, without applying any effect.
        /// </summary>
        public static string FindFirstValidGoto(Effect[] effects)
        {
            if (effects == null)
            {
                return null;
            }

            foreach (Effect e in effects)
            {
                EffectGoto g = e as EffectGoto;
                if (g != null && g.IsConditionMet())
                {
                    return g.node;
                }
            }
            return null;
        }
    }
}
