/*
 * Turns the Bluetooth radio on through the default adapter.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidBluetootService : IBluetootService
    {
        public void Enable()
        {
            #pragma warning disable CA1416 // Garantisce che questa API non venga chiamata su piattaforme antecedenti a quella supportata
            // Devices without Bluetooth have no default adapter, so the call does nothing on them.
            Android.Bluetooth.BluetoothAdapter.DefaultAdapter?.Enable();
            #pragma warning restore CA1416 // Convalida la compatibilità della piattaforma
        }
    }
}
