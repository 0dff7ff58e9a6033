/*
 * Renders HTML to a PDF at a path with a page size and margins, returning a string.
 */
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IToPdfService
    {
        Task<string> ToPdfAsync(string html, string path, PageSize pageSize, PageMargin margin);
    }
}
