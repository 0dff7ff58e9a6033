using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Signature that identifies the binary of a device model.
	/// </summary>
	public sealed class Signature
		{
		/// <summary>
		/// Type of binary signed.
		/// </summary>
		[XmlAttribute]
		public BinaryType Type {get;set;}

		/// <summary>
		/// Signature text.
		/// </summary>
		[XmlText]
		public string Sign {get;set;}
		}
	}
