using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace EnvironmentsSchema
{
	[GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[Serializable]
	[DebuggerStepThrough()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	[XmlRootAttribute("environmentsDatabase", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
	public class EnvironmentsDatabase {
		
		private Environment[] environmentsField;
		
		[XmlArrayItemAttribute("environment", IsNullable=false)]
		public Environment[] environments {
			get {
				return this.environmentsField;
			}
			set {
				this.environmentsField = value;
			}
		}
	}
	
	[GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[Serializable]
	[DebuggerStepThrough()]
	[DesignerCategoryAttribute("code")]
	[XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	public class Environment {
		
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
		
		[XmlAttributeAttribute()]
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
