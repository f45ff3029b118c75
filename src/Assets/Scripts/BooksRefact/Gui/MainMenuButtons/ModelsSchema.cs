using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Xml;
using UnityEngine;

namespace ModelsSchema
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
    [System.Xml.Serialization.XmlRootAttribute("modelsDatabase", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
	public class ModelsDatabase {
		
		private Model[] modelsField;
		
		[System.Xml.Serialization.XmlArrayItemAttribute("model", IsNullable=false)]
		public Model[] models {
			get {
				return this.modelsField;
			}
			set {
				this.modelsField = value;
			}
		}
	}
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	public class Model {
		
		private string descField;
		
		private string idField;
		
		public string desc {
			get {
				return this.descField;
			}
			set {
				this.descField = value;
			}
		}
		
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
