#pragma warning disable 1591

namespace CharacterCreationStringsSchema {
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum ChoiceValues {
        
        /// <remarks/>
        ActReckless,
        
        /// <remarks/>
        ActSkillful,
        
        /// <remarks/>
        ActCalculating,
        
        /// <remarks/>
        KaiSurvival,
        
        /// <remarks/>
        KaiSixthSense,
        
        /// <remarks/>
        KaiCamouflage,
        
        /// <remarks/>
        KaiWeaponSkill,
        
        /// <remarks/>
        KaiMindOverMatter,
        
        /// <remarks/>
        KaiMindPower,
        
        /// <remarks/>
        KaiAnimalKinship,
        
        /// <remarks/>
        KaiHealing,
        
        /// <remarks/>
        Sword,
        
        /// <remarks/>
        Axe,
        
        /// <remarks/>
        Mace,
    }
}

#pragma warning restore 1591
