/*
 * Extends IDialogService with file access. BrowseFile returns a stream and outputs the chosen file
 * name, and SaveFile takes the path as separate segments.
 */
using ObvaVex.Commissioning;
using ObvaVex.Components.Services;
using System.IO;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using Parameter = ObvaVex.Commissioning.BusinessModels.Parameter;

namespace ObvaVex.Mobile.Contracts
{
    public interface IMobileDialogService : IDialogService
    {
        Stream BrowseFile(string title, string defaultFileName, string defaultExtension, out string fileName);

        Task<bool> SaveFile(params string[] path);
    }
}
