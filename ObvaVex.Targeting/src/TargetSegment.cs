using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Informations of a target segment.
	/// </summary>
	public sealed class TargetSegment
		{
		
		#region Fields
		
		public const uint DEFAULT_ALIGNMENT = 8;	// Byte.
		
		private uint maxSize;		
		private bool maxSizeSpecified;		
		private Duration minWriteTime;		
		private static readonly TargetChannelRange[] EmptyChannels = new TargetChannelRange[0];
		
		#endregion		
		
		#region Properties
		
		/// <summary>
		/// Name of the segment.
		/// </summary>
		[XmlAttribute]
		public string Name {get;set;}
		
		/// <summary>
		/// Maximum size of the segment in bytes.
		/// </summary>
		public uint MaxSize		
			{
			get 
				{
				if (ChannelsSpecified)
					{
					uint uSize = 0;
					foreach (TargetChannelRange oChannels in Channels)
						uSize += (oChannels.Length * oChannels.Size);
					return uSize;
					}
				else	// MaxSize.
					return maxSize; 
				}
			set {maxSize = value;}
			}
		
		/// <summary>
		/// In case that the maximum size is specified calculating from the channels size,
		/// this property contents the reserved size in bytes to add.
		/// This is useful for example in ESP32 targets, where some reserved space for the table JSON
		/// must be reserved in the partition.
		/// </summary>
		/// <remarks>If MaxSize is specified, this value is ignored.</remarks>
		[DefaultValue(0)]
		public uint ReservedSize {get;set;}
		
		/// <summary>
		/// If the maximum size of the segment has been specified.
		/// </summary>
		[XmlIgnore]
		public bool MaxSizeSpecified	
			{
			get {return maxSizeSpecified || ChannelsSpecified;}
			set {maxSizeSpecified = value;}
			}
		
		/// <summary>
		/// If segment channels have been specified.
		/// </summary>
		/// <remarks>Segment channels are optional; in case that channels have not been specified,
		/// conventions are used to calculate memory channels addresses.</remarks>
		[XmlIgnore]
		public bool ChannelsSpecified {get;set;}
				
		/// <summary>
		/// Minimum segment write time as text.
		/// </summary>
		/// <remarks>If it isn't specified, minimum write time isn't considered.</remarks>
		[XmlElement("MinWriteTime")]
		[Browsable(false)]
		public string MinWriteTimeText
			{
			get {return minWriteTime.ToString();}
			set {MinWriteTimeSpecified = Duration.TryParse(value, out minWriteTime);}
			}
		
		/// <summary>
		/// Segment miniumum write time.
		/// </summary>
		/// <remarks>This property is ignored if it isn't specified.</remarks>
		[XmlIgnore]
		public Duration MinWriteTime {get {return minWriteTime;}}
		
		/// <summary>
		/// If minimum segment write time has been specified.
		/// </summary>
		[XmlIgnore]
		public bool MinWriteTimeSpecified {get;set;}
		
		/// <summary>
		/// If the Segment is supported.
		/// </summary>
		[DefaultValue(true)]
		public bool Supported {get;set;} = true;
		
		/// <summary>
		/// Memory specific segment alignment requirements in bytes.
		/// </summary>
		/// <remarks>The default value is 8 bytes.</remarks>
		[DefaultValue(8L)]
		public uint Alignment {get;set;} = DEFAULT_ALIGNMENT;
		
		/// <summary>
		/// Array of segment channels.
		/// </summary>
		[XmlArrayItem("Range", IsNullable = false)]
		public TargetChannelRange[] Channels {get;set;} = EmptyChannels;

		#endregion
		
		#region Access methods

		/// <summary>
		/// Returns the channels range with the name indicated.
		/// </summary>
		public TargetChannelRange GetChannelsRange(string type)
			{return Channels.FirstOrDefault(item => item.Type == type);}
	
		#endregion

		}

	}
