/*
 * Gives bound clients in the same process the FWUpdateService instance that created it.
 */
using Android.OS;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
	public class UpdateServiceBinder : Binder
	{
		public FWUpdateService Service { get; }

        public UpdateServiceBinder(FWUpdateService service)
		{
			Service = service;
		}
	}
}
