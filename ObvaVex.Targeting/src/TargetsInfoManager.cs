using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObvaVex.Targeting
	{
	/// <summary>
	/// This class contains methods to manage a list of target families information
	/// and query informations of devices loaded in such memory list.
	/// </summary>
	public static class TargetsInfoManager
		{
		
		#region Fields
		
		public const string tDefFileExt = ".tdef";
		
		private static readonly List<TargetInfo> targetsInfo = new List<TargetInfo>();
		
		#endregion
		
		#region Properties
		#endregion
		
		#region Access methods
		
		/// <summary>
		/// Returns the list of target families information.
		/// </summary>
		public static List<TargetInfo> GetTargetsInfo()
			{return targetsInfo;}
		
		/// <summary>
		/// Returns the target info from the file name indicated. Returns null if not found.
		/// </summary>
		public static TargetInfo GetTargetInfo(string fileName)
			{
			foreach (TargetInfo fam in targetsInfo)
				{
				if (string.Compare(fileName, fam.FileName, true) == 0)
					return fam;
				}
			return null;			
			}
		
		/// <summary>
		/// Returns the target info from the Id of the device model indicated. Returns null if not found.
		/// </summary>
		public static TargetInfo GetTargetInfo(int devModelId)
			{			
			foreach (TargetInfo fam in targetsInfo)
				{
				if (fam.Identity.Model.Id == devModelId)
					return fam;
				}
			return null;			
			}
		
		/// <summary>
		/// Returns the target info of the device family and device model indicated, or null if not found.
		/// </summary>
		public static TargetInfo GetTargetInfo(int devFamilyId, int devModelId)
			{			
			foreach (TargetInfo fam in targetsInfo)
				{
				if (fam.Identity.Family.Id == devFamilyId && fam.Identity.Model.Id == devModelId)
					return fam;
				}
			return null;			
			}
		
		/// <summary>
		/// Gets the device signature from the device model and type of signature indicated.
		/// </summary>
		public static Signature GetSignature(int devModelId, BinaryType osOrBoot)
			{
			TargetInfo file = GetTargetInfo(devModelId);
			if (file != null)	
				return file.Identity.Signatures.FirstOrDefault(item => item.Type == osOrBoot);
			return null;
			}
		
		/// <summary>
		/// Determines the device from the signature indicated, and outputs its description.
		/// </summary>
		public static Signature GetSignature(string signText, out string description)
			{return GetSignature(signText, null, out description);}
		
		/// <summary>
		/// Determines the device from the signature and type of signature indicated.
		/// </summary>
		public static Signature GetSignature(string signText, BinaryType osOrBoot)
			{return GetSignature(signText, osOrBoot, out string d);}
		
		/// <summary>
		/// Determines the device from the signature and type of signature indicated and outputs its description.
		/// </summary>
		public static Signature GetSignature(string signText, BinaryType? osOrBoot, out string description)
			{			
			foreach (TargetInfo fam in targetsInfo)
				{
				foreach (Signature sign in fam.Identity.Signatures)
					{
					if (sign.Sign == signText)
						{
						if (osOrBoot!=null && sign.Type!=osOrBoot.Value)
							continue;

						description = fam.Identity.Description;
						return sign;
						}
					}
				}				
			description = "";
			return null;
			}
		
		/// <summary>
		/// Loads in memory the targets inforation in the directory indicated. 
		/// Only loads files with the '.tdef' extension.
		/// Subdirectories are not considered.
		/// </summary>
		/// <exception cref="FormatException">Throw if it cannot cast the file info.</exception>
		public static void LoadTargetsInfo(string dirName)
			{						
			if (!Directory.Exists(dirName))
				return;
			
			foreach (string fileName in Directory.GetFiles(dirName, "*" + tDefFileExt))
				targetsInfo.Add(TargetInfo.Load(fileName) );			
			}
		
		#endregion
				
		}

	}
