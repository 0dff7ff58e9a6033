/*
 * Broadcast receiver that tracks whether the device's NFC adapter is enabled and tells listeners
 * NFCAvailable or NFCUnavailable. The state is read at construction and again on every broadcast,
 * and a new listener gets the current state at once. On a device without NFC, active stays null
 * and no listener is ever notified.
 */
using Android.Content;
using Java.Lang;
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
	public class NFCStateReceiver : BroadcastReceiver
	{
		protected List<INFCStateReceiverListner> Listeners { get; } = new List<INFCStateReceiverListner>();

		/// <summary>
		/// Null means no adapter, and then NotifyState does nothing.
		/// </summary>
		protected bool? active = null;

		public NFCStateReceiver() : base()
		{
            var defaultAdapter = Android.Nfc.NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
            if (defaultAdapter == null)
			{
				return;
			}
			active = defaultAdapter.IsEnabled;
		}

		public override void OnReceive(Context context, Intent intent)
		{
            var defaultAdapter = Android.Nfc.NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);
            if (defaultAdapter == null)
			{
				return;
			}
			// The state is read from the adapter, not from the intent extras, so any broadcast
			// this receiver gets refreshes it.
			active = defaultAdapter.IsEnabled;
			NotifyStateToAll();
		}

		private void NotifyStateToAll()
		{ 
			foreach (INFCStateReceiverListner listener in Listeners)
			{
				NotifyState(listener);
			}
		}

		private void NotifyState(INFCStateReceiverListner listener)
		{
			if (active == null || listener == null)
			{
				return;
			}
            if (active == true)
			{
				listener.NFCAvailable(); 
			}
			else
			{
				listener.NFCUnavailable();
			}
		}

		public void AddListener(INFCStateReceiverListner listener)
		{
			Listeners.Add(listener);
			// The new listener hears the current state at once. A listener added twice is notified
			// twice per change.
			NotifyState(listener);
		}

		public void RemoveListener(INFCStateReceiverListner listener)
		{
			Listeners.Remove(listener);
		}

	}

}
