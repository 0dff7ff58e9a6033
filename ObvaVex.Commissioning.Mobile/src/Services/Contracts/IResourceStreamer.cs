/*
 * Returns the bytes of a named resource.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IResourceStreamer
    {
        byte[] GetResourceBuffer(string resName);
    }
}
