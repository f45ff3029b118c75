#pragma warning disable 1591

namespace StorySchema {
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum CombatSessionInitiative {
        
        /// <remarks/>
        LoneWolfCalm,
        
        /// <remarks/>
        LoneWolfRage,
        
        /// <remarks/>
        LoneWolfInCombat,
        
        /// <remarks/>
        LoneWolfAmbush,
        
        /// <remarks/>
        LoneWolfFinalBattle,
        
        /// <remarks/>
        Enemies,
        
        /// <remarks/>
        EnemiesInCombat,
        
        /// <remarks/>
        EnemiesFinalBattle,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum CombatSessionModifierDepth {
        
        /// <remarks/>
        FirstWave,
        
        /// <remarks/>
        AllWaves,
        
        /// <remarks/>
        LoneWolf,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum CombatSessionModifierEffect {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Stunned,
        
        /// <remarks/>
        Bleeding,
        
        /// <remarks/>
        Hemorrhage,
        
        /// <remarks/>
        Cripple,
        
        /// <remarks/>
        Poisoned,
        
        /// <remarks/>
        Burning,
        
        /// <remarks/>
        SunderArmor,
        
        /// <remarks/>
        HolyBurning,
        
        /// <remarks/>
        EndlessPoisoned,
        
        /// <remarks/>
        EndlessFrenzy,
        
        /// <remarks/>
        Barrier,
        
        /// <remarks/>
        RefillRing,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum CombatSessionModifierScope {
        
        /// <remarks/>
        None,
        
        /// <remarks/>
        Minion,
        
        /// <remarks/>
        Leader,
        
        /// <remarks/>
        All,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum EndScope {
        
        /// <remarks/>
        Story,
        
        /// <remarks/>
        Chapter,
        
        /// <remarks/>
        Book,
        
        /// <remarks/>
        Death,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum Icon {
        
        /// <remarks/>
        Generic,
        
        /// <remarks/>
        GoForward,
        
        /// <remarks/>
        GoLeft,
        
        /// <remarks/>
        GoRight,
        
        /// <remarks/>
        GoBack,
        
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
        OtherSpeak,
        
        /// <remarks/>
        OtherDestiny,
        
        /// <remarks/>
        OtherTrade,
        
        /// <remarks/>
        GameLockpicking,
        
        /// <remarks/>
        GameShiantiCube,
        
        /// <remarks/>
        OtherStayHere,
        
        /// <remarks/>
        OtherGoAway,
        
        /// <remarks/>
        Sword,
        
        /// <remarks/>
        Axe,
        
        /// <remarks/>
        Mace,
        
        /// <remarks/>
        SwordChoice,
        
        /// <remarks/>
        AxeChoice,
        
        /// <remarks/>
        MaceChoice,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum MapIcon {
        
        /// <remarks/>
        MainQuest,
        
        /// <remarks/>
        SideQuest,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum MinigameType {
        
        /// <remarks/>
        Lockpicking,
        
        /// <remarks/>
        ShiantiCube,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum Mood {
        
        /// <remarks/>
        Relaxed,
        
        /// <remarks/>
        Tense,
    }
}

#pragma warning restore 1591
