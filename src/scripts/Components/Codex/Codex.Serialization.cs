#pragma warning disable 1591

namespace CodexSchema {
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum CodexCategory {
        
        /// <remarks/>
        NotablePeople,
        
        /// <remarks/>
        MonstersAndCreatures,
        
        /// <remarks/>
        Geography,
        
        /// <remarks/>
        HistoryAndCulture,
    }
}

#pragma warning restore 1591
