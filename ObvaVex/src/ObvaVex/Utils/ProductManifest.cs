using System.IO;
using System.Xml.Serialization;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Identity of a content package (XML file, root "ProductManifest")
    /// </summary>
    public class ProductManifest
    {
        #region Properties

        public string PackageMeaningufulName { get; set; }

        public string PackageRevision { get; set; }

        public string MachineCode { get; set; }

        public string OemID { get; set; }

        public string ProjectID { get; set; }

        public string ProjectVersion { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates an empty manifest
        /// </summary>
        public static ProductManifest Create()
        {
            return new ProductManifest();
        }

        /// <summary>
        /// Reads a manifest, or gives null when the file is missing or not a manifest
        /// </summary>
        public static ProductManifest Load(string path)
        {
            try
            {
                return XmlUtils.FromXml<ProductManifest>(path);
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the manifest
        /// </summary>
        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            XmlUtils.ToXml(this).Save(path);
        }

        #endregion
    }
}
