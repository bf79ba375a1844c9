using System;
using System.Collections;
using System.Runtime.InteropServices;
using CableInterface.Cable;
using Utils.PnPMessage;

namespace FTDI {
    /// <summary>
    /// Keeps the set of connected FTDI cables current. A dual-channel chip shows up as two driver
    /// nodes whose serials end in A and B, and these are merged into one FTDICable.
    /// </summary>
    public class FTDICableManager : CableManager {
        static Guid driverGuid = new Guid("219d0508-57a8-4ff5-97a1-bd86587c6c7e");
        /// <summary>
        /// This field is static, so all managers share it. UpdateDeviceArray refills this same list
        /// in place, so its SyncRoot stays the one lock for every caller.
        /// </summary>
        private static ArrayList CablesConnected = new ArrayList();
        private PnPMessageHandler pnpMsgHandler;
        private IntPtr pnpEventHandle;

        #region Event handling

        public event ChangedDelegate Changed;

        #endregion

        /// <summary>
        /// Register for plug and play first and take the first snapshot after, so a cable plugged
        /// in between the two steps still raises an event.
        /// </summary>
        public void Init(){
            pnpMsgHandler = new PnPMessageHandler();
            pnpEventHandle = pnpMsgHandler.RegisterInterface(driverGuid);
            pnpMsgHandler.PnPEvent += new PnPEventDelegate(PnPEventHandler);
            
            UpdateDeviceArray();
        }

        public void ShutDown(){
            pnpMsgHandler.PnPEvent -= new PnPEventDelegate(PnPEventHandler);
            PnPMessageHandler.Unregister(pnpEventHandle);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so later rescans leave the caller's array
        /// unchanged.
        /// </summary>
        public Cable[] GetConnectedCables(){
            FTDICable[] cables;

            lock(CablesConnected.SyncRoot){
                cables = new FTDICable[CablesConnected.Count];
                CablesConnected.CopyTo(cables);
            }

            return cables;
        }

        /// <summary>
        /// Every plug and play event triggers a full rescan, and then Changed fires whether or not
        /// the set of cables really changed.
        /// </summary>
        private void PnPEventHandler(object sender, PnPEventArgs e){
            UpdateDeviceArray();

            if(Changed != null){
                Changed();
            }
        }

        /// <summary>
        /// Rebuilds the cable list from the driver's device list. Cables already known keep their
        /// objects, and new A/B pairs become new cables.
        /// </summary>
        private void UpdateDeviceArray(){
            uint NumDevs = 0;
            FT_DEVICE_LIST_INFO_NODE[] FT_Device_Info_List = null;
            lock(CablesConnected.SyncRoot){
                bool wellFormedList = true;
                // The driver can report nodes whose description is not filled in yet. The list is
                // read again until every node has one.
                do {
                    wellFormedList = true;
                    FTDI.FT_CreateDeviceInfoList(ref NumDevs);
                    FT_Device_Info_List = new FT_DEVICE_LIST_INFO_NODE[NumDevs];

                    for(int i=0; i<NumDevs; i++){
                        FT_Device_Info_List[i] =
                            new FT_DEVICE_LIST_INFO_NODE();
                    }

                    // With no devices there is nothing to pair, so the list is cleared and the
                    // method returns early.
                    if(NumDevs==0){
                        CablesConnected.Clear();
                        return;
                    }

                    /* FTDI DLL specifies this is the way to get the device
                     * information list. */
                    ulong size = (ulong)Marshal.SizeOf(
                        FT_Device_Info_List[0]);
                    // One block holds NumDevs nodes laid out back to back. Node i sits at p +
                    // i*size, so with a size of 40 bytes node 2 starts at p + 80.
                    IntPtr p = Marshal.AllocHGlobal(
                        (int)NumDevs*(int)size);
                    FTDI.FT_GetDeviceInfoList(p,ref NumDevs);
                    for(int i = 0; i<NumDevs; i++)
                    {
                        IntPtr nodePtr = 
                            new IntPtr((long)p + (i*(long)size));
                        Marshal.PtrToStructure(
                            nodePtr, FT_Device_Info_List[i]);
                        if(FT_Device_Info_List[i].GetDescriptionString()
                            ==null){
                            wellFormedList = false;
                        }
                    }
                    // This is freed on every pass, because each retry allocates a new block.
                    Marshal.FreeHGlobal(p);

                    /* If this list is not in a well formed state give the
                     * driver some time to make it so, and then get the
                     * list again. */
                    System.Threading.Thread.Sleep(100);
                } while(!wellFormedList);

                /* Build separate lists of connected cables and of
                 * newly trouduced PnP devices and process the PnP
                 * list. */
                ArrayList UnclaimedPnPs = new ArrayList();
                ArrayList NewlyClaimedCables = new ArrayList();
                // Pass one matches each node against a known cable by description and serial, with
                // the last character of each dropped.
                for(int i=0; i<NumDevs;i++){
                    FT_DEVICE_LIST_INFO_NODE node = FT_Device_Info_List[i];
                    String PnPDescString = node.GetDescriptionString();

                    /* For INT chip (maybe all B-suffixed cables) the
                     * description ends in a space then an A while the
                     * serial number ends in a B.  Remove the trailing 
                     * A. The trailing space will be removed in 
                     * correspondece matching pass. */
                    PnPDescString = PnPDescString.Remove(
                        PnPDescString.Length - 1,1);

                    // The serial is assumed to hold at least one character. An empty serial would
                    // throw on the indexer below.
                    String PnPSerialString = node.GetSerialNumberString();
                    bool PnPSerialIsMaster = false;

                    /* For INT chip (maybe all B-suffix cables) serial
                     * number string ends in a B.  Remove the B. If 
                     * there had been an A, remove that too. Remember
                     * the B case was an A. */
                    if(PnPSerialString[PnPSerialString.Length-1]=='B'){
                        PnPSerialIsMaster = true;
                    }
                    PnPSerialString = PnPSerialString.Remove(
                        PnPSerialString.Length - 1,1);

                    bool foundPair = false;

                    /* We only care about active cables */
                    foreach(FTDICable cable in CablesConnected){
                        if(cable.description == PnPDescString
                             &&cable.serial == PnPSerialString){

                            foundPair = true;

                            // Only the B node re-claims a cable. The A node is just marked as
                            // found, so each pair adds its cable once.
                            if(!PnPSerialIsMaster){
                                break;
                            }

                            NewlyClaimedCables.Add(cable);
                            break;
                        }
                    }

                    // Nodes that match no known cable wait for pass two, where pairs are found.
                    if(!foundPair){
                        UnclaimedPnPs.Add(node);
                    }
                }

                /* Now iterate through all the unclaimed cables to see if
                 * we have a master/slave match. */
                foreach(FT_DEVICE_LIST_INFO_NODE node in UnclaimedPnPs){
                    String nSerialString = node.GetSerialNumberString();
                    String nDescString = node.GetDescriptionString();

                    // Pass two starts from each A node and looks for a B node whose serial and
                    // description match once their last characters are dropped.
                    if(nSerialString[nSerialString.Length-1]!='A'){
                        continue;
                    }

                    nSerialString = nSerialString.Remove(
                        nSerialString.Length-1,1);
                    nDescString = nDescString.Remove(
                        nDescString.Length-1,1);

                    foreach(FT_DEVICE_LIST_INFO_NODE node1 in UnclaimedPnPs){
                        String SerialString = 
                            node1.GetSerialNumberString();
                        String DescString =
                             node1.GetDescriptionString();

                        if(SerialString[SerialString.Length-1]!='B'){
                            continue;
                        }

                        SerialString = SerialString.Remove(
                            SerialString.Length-1,1);
                        DescString = DescString.Remove(
                            DescString.Length-1,1);

                        if(nDescString==DescString
                            && nSerialString == SerialString){

                            // The new cable is named with the stripped description and serial, so
                            // pass one on the next scan finds it again.
                            FTDICable newCable = new FTDICable(
                                nDescString, nSerialString,pnpMsgHandler);
                            newCable.StatusChanged += new
                                ChangedDelegate(StatusChanged);
                            NewlyClaimedCables.Add(newCable);
                        }
                    }

                }
                // Cables whose B node is gone drop out of the list here. Their StatusChanged
                // handlers stay attached.
                CablesConnected.Clear();
                CablesConnected.AddRange(NewlyClaimedCables);
            }
        }

        private void StatusChanged(){
            if(Changed != null){
                Changed();
            }
        }

        /* Determines whether or not the driver is present.
         * Expects no arguements and returns true if the driver is present
         * and false if not. */
        public static bool DriverPresent(){
            uint NumDevsChkdrv = 0;
            try{
                FTDI.FT_CreateDeviceInfoList(ref NumDevsChkdrv);
                return true;
            }
            catch(Exception){
                return false;
            }
        }
    }
}
