#pragma warning disable 1591

namespace MapSchema {
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum HideWhenUnvisited {
        
        /// <remarks/>
        No,
        
        /// <remarks/>
        Name,
        
        /// <remarks/>
        Icon,
        
        /// <remarks/>
        NameAndIcon,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    public enum Meditation {
        
        /// <remarks/>
        Disallowed,
        
        /// <remarks/>
        Safe,
        
        /// <remarks/>
        LowDanger,
        
        /// <remarks/>
        MediumDanger,
        
        /// <remarks/>
        HighDanger,
    }
}

#pragma warning restore 1591
