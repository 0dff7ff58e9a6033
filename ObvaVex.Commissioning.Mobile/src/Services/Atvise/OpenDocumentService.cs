using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Atvise
{
    /// <summary>Service <c>OpenDocument</c>: <c>{name}</c>, a file of the <c>docs</c> folder of the package (e.g. "manual.pdf").</summary>
    public abstract class BaseOpenDocumentService : BaseWebService
    {
        /// <inheritdoc/>
        public override Task<object> Invoke(JObject request) => Task.FromResult(OpenDocument((string)request["name"]));

        /// <summary>Opens a document of the package of the connected device.</summary>
        protected abstract object OpenDocument(string name);
    }

    /// <summary>Opens the document with the app of the phone and answers <c>{opened}</c>.</summary>
    public class OpenDocumentService : BaseOpenDocumentService
    {
        /// <inheritdoc/>
        protected override object OpenDocument(string name)
        {
            string folder = Path.GetFullPath(MobileWorkspace.Paths.DocumentsFolder) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(folder, name ?? string.Empty));
            if (!path.StartsWith(folder) || !File.Exists(path))
                throw new ArgumentException($"Unknown document {name}");
            return new { opened = IoC.Instance.Resolve<IPlatformService>().OpenFilePath(path) };
        }
    }
}
