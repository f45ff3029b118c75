namespace ArtworksSchema
{
	using System.Xml.Serialization;
	
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	[System.Xml.Serialization.XmlRootAttribute("artworksDatabase", Namespace="http://www.pririlio.it/LoneWolf", IsNullable=false)]
	public partial class ArtworksDatabase
	{
		
		private ArtworkGroup[] artworkGroupsField;
		
		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("group", IsNullable=false)]
		public ArtworkGroup[] artworkGroups
		{
			get
			{
				return this.artworkGroupsField;
			}
			set
			{
				this.artworkGroupsField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	public partial class ArtworkGroup
	{
		
		private string descField;
		
		private Artwork[] artworksField;
		
		private string idField;
		
		/// <remarks/>
		public string desc
		{
			get
			{
				return this.descField;
			}
			set
			{
				this.descField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlArrayItemAttribute("artwork", IsNullable=false)]
		public Artwork[] artworks
		{
			get
			{
				return this.artworksField;
			}
			set
			{
				this.artworksField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string id
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pririlio.it/LoneWolf")]
	public partial class Artwork
	{
		
		private string descField;
		
		private string idField;
		
		/// <remarks/>
		public string desc
		{
			get
			{
				return this.descField;
			}
			set
			{
				this.descField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string id
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
			}
		}
	}
}
