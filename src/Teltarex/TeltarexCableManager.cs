/*
 * Tracks the cables reported for one driver interface GUID and notifies subscribers when that set
 * changes. Init registers for plug-and-play notifications, builds a device list for the GUID and
 * attaches ChangedHandler before the first Refresh, so any change that Refresh reports is handled.
 * Each change rebuilds ConnectedCables and then raises Changed. A status change on any cable
 * created here also raises Changed. ShutDown uses the handler and registration that Init created,
 * so it must come after Init.
 */
using System;
using System.Collections;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using CableInterface.Cable;
using ZalteFen;

namespace Teltarex
{
	public class TeltarexCableManager : CableInterface.Cable.CableManager
	{
		// implement driver guid
		private Guid driverGuid=new Guid("{5EC78E73-AFDC-465F-B4EC-301E00C42EE8}");
		/// <summary>
		/// Starts empty so GetConnectedCables returns an empty array, not null, before the first
		/// update; each update replaces the whole array.
		/// </summary>
		TeltarexCable[] ConnectedCables = new TeltarexCable[0];

        ZalteFenDeviceList deviceList;
        Utils.PnPMessage.PnPMessageHandler pnpMsgHandler;
        IntPtr pnpRegistration;

        public TeltarexCableManager()
        {
        }

        /// <summary>
        /// called to initialize a manager
        /// </summary>
        public void Init()
        {
            pnpMsgHandler = new Utils.PnPMessage.PnPMessageHandler();
            pnpRegistration = pnpMsgHandler.RegisterInterface(driverGuid);

            deviceList = new ZalteFenDeviceList(pnpMsgHandler);
            deviceList.AddGuid(driverGuid, false);

            deviceList.DeviceListChanged += new ZalteFen.DeviceListChangedDelegate(ChangedHandler);
            deviceList.Refresh();
        }
        
        
        /// <summary>
        /// called to shutdown a manager
        /// </summary>
		public void ShutDown()
		{
            // A new delegate for the same method and target compares equal, so this removes the
            // one added in Init.
            deviceList.DeviceListChanged -= new ZalteFen.DeviceListChangedDelegate(ChangedHandler);
            Utils.PnPMessage.PnPMessageHandler.Unregister(pnpRegistration);
        }

		public CableInterface.Cable.Cable[] GetConnectedCables()
		{
			// Returns the current array itself; a caller keeps the old array after a later update.
			return ConnectedCables;
		}


        /// <summary>
        /// private function to refresh connected device list
        /// </summary>
        private void ChangedHandler(Object sender, EventArgs e)
        {
            UpdateDeviceList();
            // Copying to a local means a concurrent unsubscribe between the null check and the
            // call cannot leave it null.
            ChangedDelegate handler = changedHandlers;
            if (handler != null)
            {
                handler(); 
            }
        }

        private void UpdateDeviceList()
        {
            ZalteFenDeviceListItem[] tmpList = deviceList.ConnectedDevices;

            ArrayList NewConnectedCables = new ArrayList();
            bool[] updated = new bool[ConnectedCables.Length];
            for (int i = 0; i < updated.Length; i++)
                updated[i] = false;

            for (int i = 0; i < tmpList.Length; i++)
            {
                bool NewItem = true;
                for (int j = 0; j < ConnectedCables.Length; j++)
                {
                    // A device matches an existing cable by product name and serial number
                    // together. For example, old cables A/1 and A/2 with reported devices A/2 and
                    // B/7 give the old A/2 object, a new B/7 cable, and A/1 is dropped.
                    if (tmpList[i].ProductName == 
                            ConnectedCables[j].theZalteFenDeviceListItem.ProductName &&
                        tmpList[i].SerialNumber == 
                            ConnectedCables[j].theZalteFenDeviceListItem.SerialNumber)
                    {
                        NewConnectedCables.Add(ConnectedCables[j]);
                        updated[j] = true;
                        NewItem = false;
                        break;
                    }
                }

                if (NewItem==true)
                {
                    TeltarexCable nc = new TeltarexCable(tmpList[i], pnpMsgHandler );
                    // Forwards each new cable's status changes to this manager's Changed
                    // subscribers.
                    nc.StatusChanged += new ChangedDelegate(nc_StatusChanged);
                    NewConnectedCables.Add(nc);
                }
            }
            ConnectedCables = new TeltarexCable[NewConnectedCables.Count];
            NewConnectedCables.CopyTo(ConnectedCables);
        }

        private void nc_StatusChanged()
        {
            ChangedDelegate handler = changedHandlers;
            if (handler != null)
            {
                handler();
            }
        }

        public static bool DriverPresent()
        {
            // Always reports true.
            return true;
        }

        /// <summary>
        /// Add and remove read the current delegate, build the combined one and store it only if
        /// the field is unchanged, retrying otherwise, so concurrent subscriptions are not lost.
        /// </summary>
        public event CableInterface.Cable.ChangedDelegate Changed 
        {
            add 
            {
                CableInterface.Cable.ChangedDelegate tmp;
                do {
                    tmp = changedHandlers;
                } while 
                (System.Threading.Interlocked.CompareExchange(ref changedHandlers,
                (CableInterface.Cable.ChangedDelegate) System.Delegate.Combine(tmp,
                value), tmp) != tmp);
            }
            remove 
            {
                CableInterface.Cable.ChangedDelegate tmp;
                do {
                    tmp = changedHandlers;
                } while 
                (System.Threading.Interlocked.CompareExchange(ref changedHandlers,
                (CableInterface.Cable.ChangedDelegate) System.Delegate.Remove(tmp,
                value), tmp) != tmp);
            }
        }

        ChangedDelegate changedHandlers;
	}
}
