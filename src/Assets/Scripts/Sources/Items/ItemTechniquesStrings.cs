namespace ItemTechniquesStringsSchema {
    using System.Xml.Serialization;
    using System;
	using System.Collections.Generic;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("itemTechniquesStrings", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ItemTechniquesStrings {
	    private Dictionary<string, ItemTechnique> techniquesMap;
		
		private static ItemTechniquesStrings instance = null;

        private ItemTechnique[] itemTechniquesField;

		public static ItemTechniquesStrings GetInstance()
		{
			if( instance == null )
			{
				// load the localized version of the resource
				instance = BookResourceManager.LoadLocalizedResourceFromXML<ItemTechniquesStrings>("ItemTechniquesStrings");
				if( instance != null )
					instance.buildMaps();
			}
			
			return instance;
		}

		// Reload the localized version of the database information if available.
		// Used when the language is changed in game.
		public static void ReloadLocalizedDatabase()
		{
			instance = null;

			instance = BookResourceManager.LoadLocalizedResourceFromXML<ItemTechniquesStrings>("ItemTechniquesStrings");
			if( instance != null )
				instance.buildMaps();
		}

		public ItemTechnique GetTechniqueStrings(string key)
		{
			ItemTechnique strings;
			if( techniquesMap.TryGetValue( key, out strings ) )
				return strings;
				
			strings = new ItemTechnique();
			strings.key = key;
			strings.shortDesc = key;
			strings.longDesc = "MISSING DESCRIPTION";
			
			return strings;
		}
		
		public bool HasStrings(string key)
		{
			return techniquesMap.ContainsKey( key );
		}
		
		void buildMaps()
		{
			if( techniquesMap != null )
				techniquesMap.Clear();
			else
				techniquesMap = new Dictionary<string, ItemTechnique>();
				
			foreach(ItemTechnique t in itemTechniques)
			{
				techniquesMap.Add( t.key, t );
			}
		}
		
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("itemTechnique", IsNullable=false)]
        public ItemTechnique[] itemTechniques {
            get {
                return this.itemTechniquesField;
            }
            set {
                this.itemTechniquesField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    public class ItemTechnique {
        
        private string keyField;
        
        private string shortDescField;
        
        private string longDescField;

        private string longDesc2Field;
        
        /// <remarks/>
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        /// <remarks/>
        public string shortDesc {
            get {
                return this.shortDescField;
            }
            set {
                this.shortDescField = value;
            }
        }

        public string longDesc {
            get {
                return this.longDescField;
            }
            set {
                this.longDescField = value;
            }
        }

        public string longDesc2 {
            get {
                return this.longDesc2Field;
            }
            set {
                this.longDesc2Field = value;
            }
        }
    }
}
