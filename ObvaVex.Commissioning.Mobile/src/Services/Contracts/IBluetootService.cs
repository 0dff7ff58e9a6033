/*
 * Exposes a single Enable call for the device radio named in the interface.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IBluetootService
    {
        void Enable();
    }
}
