using System.IO;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// Informations of a target family, loaded from a target definition file (.tdef, XML).
	/// </summary>
	[XmlRoot("Target")]
	public sealed class TargetInfo
		{

		#region Properties

		/// <summary>
		/// Name of the file the information was loaded from.
		/// </summary>
		[XmlIgnore]
		public string FileName {get;private set;}

		/// <summary>
		/// Identity of the target: family, model, description and signatures.
		/// </summary>
		public TargetIdentity Identity {get;set;} = new TargetIdentity();

		/// <summary>
		/// Memory segments of the target.
		/// </summary>
		[XmlArrayItem("Segment", IsNullable = false)]
		public TargetSegment[] Segments {get;set;} = new TargetSegment[0];

		/// <summary>
		/// Options of the target.
		/// </summary>
		[XmlArrayItem("Option", IsNullable = false)]
		public TargetOption[] Options {get;set;} = new TargetOption[0];

		/// <summary>
		/// Defines of the target.
		/// </summary>
		[XmlArrayItem("Define", IsNullable = false)]
		public TargetDefine[] Defines {get;set;} = new TargetDefine[0];

		/// <summary>
		/// System files of the target.
		/// </summary>
		[XmlArrayItem("File", IsNullable = false)]
		public TargetSystemFile[] SystemFiles {get;set;} = new TargetSystemFile[0];

		#endregion

		#region Methods

		/// <summary>
		/// Loads the target information from the file indicated.
		/// </summary>
		/// <exception cref="System.FormatException">Throw if the file is not a target definition.</exception>
		public static TargetInfo Load(string fileName)
			{
			try
				{
				using (var stream = File.OpenRead(fileName))
					{
					var info = (TargetInfo)new XmlSerializer(typeof(TargetInfo)).Deserialize(stream);
					info.FileName = Path.GetFileName(fileName);
					return info;
					}
				}
			catch (System.InvalidOperationException ex)
				{
				throw new System.FormatException($"{fileName}: {ex.Message}", ex);
				}
			}

		#endregion

		}

	/// <summary>
	/// Identity of a target.
	/// </summary>
	public sealed class TargetIdentity
		{
		/// <summary>
		/// Family of the target.
		/// </summary>
		public TargetIdentifier Family {get;set;} = new TargetIdentifier();

		/// <summary>
		/// Model of the target.
		/// </summary>
		public TargetIdentifier Model {get;set;} = new TargetIdentifier();

		/// <summary>
		/// Description of the target.
		/// </summary>
		public string Description {get;set;}

		/// <summary>
		/// Signatures of the binaries of the target.
		/// </summary>
		[XmlArrayItem("Signature", IsNullable = false)]
		public Signature[] Signatures {get;set;} = new Signature[0];
		}

	/// <summary>
	/// Identifier of a target family or model.
	/// </summary>
	public sealed class TargetIdentifier
		{
		/// <summary>
		/// Numeric identifier.
		/// </summary>
		[XmlAttribute]
		public int Id {get;set;}

		/// <summary>
		/// Name.
		/// </summary>
		[XmlAttribute]
		public string Name {get;set;}
		}

	}
