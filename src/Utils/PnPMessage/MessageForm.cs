namespace Utils.PnPMessage {
	using System;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.InteropServices;

	/// <summary>
	/// A dummy form to catch Windows messages.
	/// </summary>
	internal class MessageForm : global::System.Windows.Forms.Form {
		
		private PnPMessageHandler pnpMsgHandler;
		private IContainer components;

		/// <summary>
		/// Creates a new instance of the MessageForm class.
		/// </summary>
		/// <param name="pnpMsgHandler">Reference to the parent PnPMessageHandler instance.</param>
		public MessageForm(PnPMessageHandler pnpMsgHandler) {
			this.pnpMsgHandler = pnpMsgHandler;
			this.InitializeComponent();
		}

		/// <summary>
		/// Overrides the default message loop to catch Windows messages.
		/// </summary>
		/// <param name="m">Windows message.</param>
		protected override void WndProc(ref Message m) {
			
			uint deviceType;
			DEV_BROADCAST_DEVICEINTERFACE devIF;
			DEV_BROADCAST_HANDLE devHandle;
			Guid guid;
			PnPEventArgs eventArgs = null;

			if(m.Msg == Win32API.WM_DEVICECHANGE) {
				// The event code in wParam is compared as uint, since the DBT_ constants are
				// declared unsigned.
				switch((uint)(int)m.WParam) {
					case Win32API.DBT_DEVICEARRIVAL:
						// Offset 4 of the broadcast header holds the device type, which selects
						// the structure used to read the rest of lParam.
						deviceType = (uint)Marshal.ReadInt32(m.LParam, 4);

						switch(deviceType) {
							case Win32API.DBT_DEVTYP_DEVICEINTERFACE:
								devIF = new DEV_BROADCAST_DEVICEINTERFACE();
								Marshal.PtrToStructure(m.LParam, devIF);
								guid = new Guid(devIF.dbcc_classguid);
								eventArgs = new PnPEventArgs(PnPEventType.DeviceArrived, PnPEventInformation.InterfaceGUID, guid, IntPtr.Zero);
								// Arrivals are only reported for interface notifications; other
								// device types pass through without an event.
								this.pnpMsgHandler.OnPnPEvent(eventArgs);
								break;
						}

						break;

					case Win32API.DBT_DEVICEREMOVECOMPLETE:
						deviceType = (uint)Marshal.ReadInt32(m.LParam, 4);

						switch(deviceType) {
							case Win32API.DBT_DEVTYP_DEVICEINTERFACE:
								devIF = new DEV_BROADCAST_DEVICEINTERFACE();
								Marshal.PtrToStructure(m.LParam, devIF);
								guid = new Guid(devIF.dbcc_classguid);
								eventArgs = new PnPEventArgs(PnPEventType.DeviceRemoved, PnPEventInformation.InterfaceGUID, guid, IntPtr.Zero);
								break;

							case Win32API.DBT_DEVTYP_HANDLE:
								devHandle = new DEV_BROADCAST_HANDLE();
								Marshal.PtrToStructure(m.LParam, devHandle);
								eventArgs = new PnPEventArgs(PnPEventType.DeviceRemoved, PnPEventInformation.DeviceHandle, Guid.Empty, devHandle.dbch_handle);
								// A handle notification is released once its device has been
								// removed, so callers must not unregister that handle again.
								PnPMessageHandler.Unregister(devHandle.dbch_hdevnotify);
								break;
						}

						if(eventArgs != null) {
							this.pnpMsgHandler.OnPnPEvent(eventArgs);
						}

						break;
				}
			}

			// Every message, including handled ones, is still passed to the base window procedure.
			base.WndProc(ref m);
		}

		/// <summary>
		/// Overrides the default IDisposable interface method.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			if(disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// MessageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "MessageForm";
			this.WindowState = FormWindowState.Minimized;
			this.ResumeLayout(false);
		}
	}
}
