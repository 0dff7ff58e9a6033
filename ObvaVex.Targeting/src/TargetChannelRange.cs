using System;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Describes a target channels memory range.
	/// </summary>
	public sealed class TargetChannelRange
		{
		
		/// <summary>
		/// Length of the range in number of channels.
		/// </summary>
		[XmlIgnore]
		public uint Length {get {return (Upper - Lower) + 1;}}
		
		/// <summary>
		/// Lower channel number in the range.
		/// </summary>
		public uint Lower {get;set;}
		
		/// <summary>
		/// Upper channel number in the range.
		/// </summary>
		public uint Upper {get;set;}
		
		/// <summary>
		/// Size of the channel in bytes.
		/// </summary>
		public uint Size {get;set;}
		
		/// <summary>
		/// Type of the channel.
		/// </summary>
		public string Type {get;set;}			
		
		#region Access methods
		
		/// <summary>
		/// Output the texto of the channel range as specified in .tdef files.
		/// </summary>
		public string ToText()
			{return Lower.ToString() + ".." + Upper.ToString();}
	
		#endregion
		
		}
	
	}
