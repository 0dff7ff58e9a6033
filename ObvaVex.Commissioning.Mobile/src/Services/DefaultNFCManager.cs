/*
 * Default NFC manager that adds no members and keeps all behavior from BaseNFCManager.
 */
using ObvaVex.Commissioning.Mobile.NFC;

namespace ObvaVex.Commissioning.Mobile.Services
{
    public class DefaultNFCManager : BaseNFCManager
    {
        public DefaultNFCManager()
        {
        }
    }
}
