using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Describes a system file used for compilation.
	/// </summary>
	public sealed class TargetSystemFile
		{
		
		/// <summary>
		/// Name of the system file.
		/// </summary>
		[XmlAttribute]
		public string Name {get;set;}
		
		}
	
	}
