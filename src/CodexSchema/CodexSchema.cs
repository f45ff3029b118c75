using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CodexSchema
{
	[GeneratedCode("xsd", "0.0.0.0")]
	[Serializable]
	[DebuggerStepThrough]
	[XmlType(Namespace = "http://www.pririlio.it/LoneWolf")]
	[XmlRoot("codex", Namespace = "http://www.pririlio.it/LoneWolf", IsNullable = false)]
	[DesignerCategory("code")]
	public class Codex // <codex
	{
		private string biographyField; // <biography
		private CodexEntry[] entriesField; // <entries.. <codexEntry..
		
		public Codex()
		{
		}

		public List<CodexEntry> GetEntriesByCategory(CodexCategory category)
		{
			List<CodexEntry> list = new List<CodexEntry>();
			CodexEntry[] array = entries;
			foreach (CodexEntry codexEntry in array)
			{
				if (codexEntry.category == category)
				{
					list.Add(codexEntry);
				}
			}
			return list;
		}

		public List<CodexEntry> GetEntriesByAct(int act)
		{
			List<CodexEntry> list = new List<CodexEntry>();
			CodexEntry[] array = entries;
			foreach (CodexEntry codexEntry in array)
			{
				if (codexEntry.act == act)
				{
					list.Add(codexEntry);
				}
			}
			return list;
		}

		public string biography
		{
			get
			{
				return biographyField;
			}
			set
			{
				biographyField = value;
			}
		}

		[XmlArrayItem("codexEntry", IsNullable = false)]
		public CodexEntry[] entries
		{
			get
			{
				return entriesField;
			}
			set
			{
				entriesField = value;
			}
		}
	}

	[Serializable]
	[DebuggerStepThrough]
	[GeneratedCode("xsd", "0.0.0.0")]
	[DesignerCategory("code")]
	[XmlType(Namespace = "http://www.pririlio.it/LoneWolf")]
	public class CodexEntry
	{
		private string titleField; // <title
		private string descriptionField; // <description
		private string keyField; // <codexEntry key
		private CodexCategory categoryField; // <codexEntry category
		private string imageField; // <codexEntry image
		private int actField; 
		private bool startsUnlockedField;

		public CodexEntry()
		{
			actField = 1;
			startsUnlockedField = false;
		}

		public string title
		{
			get
			{
				return titleField;
			}
			set
			{
				titleField = value;
			}
		}

		public string description
		{
			get
			{
				return descriptionField;
			}
			set
			{
				descriptionField = value;
			}
		}

		[XmlAttribute]
		public string key
		{
			get
			{
				return keyField;
			}
			set
			{
				keyField = value;
			}
		}

		[XmlAttribute]
		public CodexCategory category
		{
			get
			{
				return categoryField;
			}
			set
			{
				categoryField = value;
			}
		}

		[XmlAttribute]
		public string image
		{
			get
			{
				return imageField;
			}
			set
			{
				imageField = value;
			}
		}

		[DefaultValue(1)]
		[XmlAttribute]
		public int act
		{
			get
			{
				return actField;
			}
			set
			{
				actField = value;
			}
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool startsUnlocked
		{
			get
			{
				return startsUnlockedField;
			}
			set
			{
				startsUnlockedField = value;
			}
		}
	}
}
