namespace StorySchema {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class CombatSessionModifier {
        
        private string conditionField;
        
        private CombatSessionModifierDepth depthField;
        
        private CombatSessionModifierScope scopeField;
        
        private CombatSessionModifierEffect effectField;
        
        private float damageField;
        
        public CombatSessionModifier() {
            this.depthField = CombatSessionModifierDepth.FirstWave;
            this.scopeField = CombatSessionModifierScope.None;
            this.effectField = CombatSessionModifierEffect.None;
            this.damageField = 0f;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CombatSessionModifierDepth.FirstWave)]
        public CombatSessionModifierDepth depth {
            get {
                return this.depthField;
            }
            set {
                this.depthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CombatSessionModifierScope.None)]
        public CombatSessionModifierScope scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(CombatSessionModifierEffect.None)]
        public CombatSessionModifierEffect effect {
            get {
                return this.effectField;
            }
            set {
                this.effectField = value;
            }
        }
        
        /// <remarks>Damage dealt to the target before the combat starts, in percent of its health.</remarks>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0f)]
        public float damage {
            get {
                return this.damageField;
            }
            set {
                this.damageField = value;
            }
        }

        /// <summary>
        /// The buff the modifier puts on its target at the start of the combat.
        /// </summary>
        public BuffId Buff()
        {
            switch (effect)
            {
                case CombatSessionModifierEffect.Stunned:
                    return BuffId.STUNNED;
                case CombatSessionModifierEffect.Bleeding:
                    return BuffId.BLEEDING;
                case CombatSessionModifierEffect.Hemorrhage:
                    return BuffId.HEMORRHAGE;
                case CombatSessionModifierEffect.Cripple:
                    return BuffId.CRIPPLE;
                case CombatSessionModifierEffect.Poisoned:
                    return BuffId.POISONED;
                case CombatSessionModifierEffect.Burning:
                    return BuffId.BURNING;
                case CombatSessionModifierEffect.SunderArmor:
                    return BuffId.SUNDER_ARMOR;
                case CombatSessionModifierEffect.HolyBurning:
                    return BuffId.HOLY_BURNING;
                case CombatSessionModifierEffect.EndlessPoisoned:
                    return BuffId.ENDLESS_POISONED;
                case CombatSessionModifierEffect.EndlessFrenzy:
                    return BuffId.ENDLESS_FRENZY;
                case CombatSessionModifierEffect.Barrier:
                    return BuffId.BARRIER;
                case CombatSessionModifierEffect.RefillRing:
                    return BuffId.REFILL;
                default:
                    return BuffId.NONE;
            }
        }

        public override string ToString()
        {
            return string.Format("[modifier: depth='{0}', scope='{1}', effect='{2}', damage='{3}', condition='{4}']",
                depth, scope, effect, damage, condition);
        }
    }
}
