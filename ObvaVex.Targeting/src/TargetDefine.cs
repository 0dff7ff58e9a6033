using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Describes a target define.
	/// </summary>
	public sealed class TargetDefine
		{
		
		/// <summary>
		/// Name of the define.
		/// </summary>
		[XmlAttribute]
		public string Name {get;set;}

		/// <summary>
		/// Define value text.
		/// </summary>
		[XmlText]
		public string Value {get;set;}		
		
		}
	
	}
