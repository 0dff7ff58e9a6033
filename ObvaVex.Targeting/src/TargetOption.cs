using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Describes a target code generation option.
	/// </summary>
	public sealed class TargetOption
		{
		
		/// <summary>
		/// Name of the option.
		/// </summary>
		[XmlAttribute]
		public string Name {get;set;}
		
		[System.ComponentModel.DefaultValue(true)]
		public bool Supported {get;set;}
		
		/// <summary>
		/// Value of the option. The interpretation of such value is provided by the compiler tool,
		/// it usually will depend on the option.
		/// </summary>
		public string Value {get;set;}
		
		#region Constructors.
		public TargetOption()
			{
			Supported = true;
			}
		#endregion
		}
	
	}
