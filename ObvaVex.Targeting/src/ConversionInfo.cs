using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Units of measure known by the conversions and the conversion zones (unit systems) offered,
	/// loaded from the Conversions.xml data file embedded in this assembly.
	/// </summary>
	[XmlRoot("Conversions")]
	public sealed class ConversionInfo
		{
		private static ConversionInfo defaultInfo;

		/// <summary>
		/// Conversion information of the embedded data file.
		/// </summary>
		public static ConversionInfo Default
			{
			get
				{
				if (defaultInfo == null)
					using (var stream = typeof(ConversionInfo).Assembly.GetManifestResourceStream("ObvaVex.Targeting.Resources.Conversions.xml"))
						defaultInfo = (ConversionInfo)new XmlSerializer(typeof(ConversionInfo)).Deserialize(stream);
				return defaultInfo;
				}
			}

		/// <summary>
		/// Units of measure known.
		/// </summary>
		[XmlArrayItem("Unit", IsNullable = false)]
		public ConversionUnit[] Units {get;set;} = new ConversionUnit[0];

		/// <summary>
		/// Conversion zones offered.
		/// </summary>
		[XmlArrayItem("Zone", IsNullable = false)]
		public ConversionZone[] Zones {get;set;} = new ConversionZone[0];
		}

	/// <summary>
	/// Unit of measure known by the conversions.
	/// </summary>
	public sealed class ConversionUnit
		{
		/// <summary>
		/// Identifier of the unit (e.g. DEGREE_CELSIUS).
		/// </summary>
		[XmlAttribute]
		public string Id {get;set;}

		/// <summary>
		/// Identifier of the unit it refers to for the conversions (e.g. BAR for a relative pressure), if any.
		/// </summary>
		[XmlAttribute]
		public string RefId {get;set;}
		}
	}
