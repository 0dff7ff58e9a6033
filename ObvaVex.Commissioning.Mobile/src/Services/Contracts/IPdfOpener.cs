/*
 * Opens the PDF at a given file path.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IPdfOpener
    {
        void OpenPDF(string filePath);
    }
}
