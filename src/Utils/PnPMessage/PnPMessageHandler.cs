namespace Utils.PnPMessage {
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The signature of the Plug and Play event handling method.
	/// </summary>
	/// <param name="sender">The source of the PnPEvent.</param>
	/// <param name="e">This parameter contains the information about the event.</param>
	public delegate void PnPEventDelegate(object sender, PnPEventArgs e);

	/// <summary>
	/// This class implements methods for handling Plug and Play events.
	/// </summary>
	public class PnPMessageHandler {

		private MessageForm msgForm;
		private PnPEventDelegate pnpEventHandler;

		/// <summary>
		/// Occurs when a Plug and Play event happens.
		/// </summary>
		public event PnPEventDelegate PnPEvent {
			// Lock-free add: the combined delegate is stored only if no other thread changed the
			// field meanwhile, otherwise it retries.
			add {
				PnPEventDelegate oldHandler, newHandler;

				do {
					oldHandler = pnpEventHandler;
					newHandler = (PnPEventDelegate)Delegate.Combine(oldHandler, value);
				} while(oldHandler != System.Threading.Interlocked.CompareExchange<PnPEventDelegate>(ref pnpEventHandler, newHandler, oldHandler));
			}

			// Same retry loop as add, so concurrent removes cannot lose each other's changes.
			remove {
				PnPEventDelegate oldHandler, newHandler;

				do {
					oldHandler = pnpEventHandler;
					newHandler = (PnPEventDelegate)Delegate.Remove(oldHandler, value);
				} while(oldHandler != System.Threading.Interlocked.CompareExchange<PnPEventDelegate>(ref pnpEventHandler, newHandler, oldHandler));
			}
		}

		/// <summary>
		/// Constructs a new PnPMessageHandler instance.
		/// </summary>
		public PnPMessageHandler() {
			// The hidden form provides the window handle that receives WM_DEVICECHANGE;
			// notifications are handled on the thread that runs its messages.
			this.msgForm = new MessageForm(this);
		}

		/// <summary>
		/// Registers a device to send administrative notification informations for.
		/// </summary>
		/// <param name="interfaceGuid">Specifies the interface GUID.</param>
		/// <returns>Handle to a device notification. This Handle is used to unregister the device notification.</returns>
		public IntPtr RegisterInterface(Guid interfaceGuid) {
			DEV_BROADCAST_DEVICEINTERFACE notificationFilter = new DEV_BROADCAST_DEVICEINTERFACE();
			// The filter must carry its own marshalled size in dbcc_size for the registration
			// call.
			notificationFilter.dbcc_size = Marshal.SizeOf(notificationFilter);
			notificationFilter.dbcc_devicetype = Win32API.DBT_DEVTYP_DEVICEINTERFACE;
			notificationFilter.dbcc_classguid = interfaceGuid.ToByteArray();
			// On failure this throws instead of returning IntPtr.Zero; the returned handle must
			// later go to Unregister.
			IntPtr eventHandle = Win32API.RegisterDeviceNotification(this.msgForm.Handle, notificationFilter, Win32API.DEVICE_NOTIFY_WINDOW_HANDLE);

			if(eventHandle == IntPtr.Zero) {
				throw new Exception("Unable to register for Plug and Play events.");
			}

			return eventHandle;
		}

		/// <summary>
		/// Registers a device to send administrative notification informations for.
		/// </summary>
		/// <param name="deviceHandle">Specifies the device handle.</param>
		/// <returns>Handle to a device notification. This Handle is used to unregister the device notification.</returns>
		public IntPtr RegisterDevice(IntPtr deviceHandle) {
			DEV_BROADCAST_HANDLE notificationFilter = new DEV_BROADCAST_HANDLE();
			notificationFilter.dbch_size = Marshal.SizeOf(notificationFilter);
			notificationFilter.dbch_devicetype = Win32API.DBT_DEVTYP_HANDLE;
			notificationFilter.dbch_handle = deviceHandle;
			IntPtr eventHandle = Win32API.RegisterDeviceNotification(this.msgForm.Handle, notificationFilter, Win32API.DEVICE_NOTIFY_WINDOW_HANDLE);

			if(eventHandle == IntPtr.Zero) {
				throw new Exception("Unable to register for Plug and Play events.");
			}

			return eventHandle;
		}

		/// <summary>
		/// Stops a device from sending notifications.
		/// </summary>
		/// <param name="eventHandle">Device notification handle to be stopped.</param>
		public static void Unregister(IntPtr eventHandle) {
			// A zero handle is ignored, so Unregister may be called with an unset handle.
			if(eventHandle != IntPtr.Zero) {
				Win32API.UnregisterDeviceNotification(eventHandle);
			}
		}

		/// <summary>
		/// Raises the OnPnPEvent event.
		/// </summary>
		/// <param name="e">A PnPEventArgs that contains informations on the occured event.</param>
		internal void OnPnPEvent(PnPEventArgs e) {
			// A local copy is taken so a handler removed on another thread between the null check
			// and the call cannot cause a null call.
			PnPEventDelegate tmp = this.pnpEventHandler;

			if(tmp != null) {
				tmp(this, e);
			}
		}
	}
}
