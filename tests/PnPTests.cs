/*
 * Simulates plug-and-play arrivals for the FTDI and Teltarex cable managers. It gets each
 * manager's private message handler through reflection and invokes its event method directly, with
 * no real window message. The tests check that an arrival raises the manager's Changed event, that
 * a device list refreshed over two interface GUIDs holds one device, and that a closed cable panel
 * in the main window reopens after a new arrival. Window tests pump the message loop, because
 * Changed is handled through BeginInvoke.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CableInterface.Cable;
using FTDI;
using GUI;
using Teltarex;
using Utils.PnPMessage;
using Xunit;
using ZalteFen;

namespace HardwareTool.Tests
{
    public class PnPTests
    {
        // A device-interface arrival, as MessageForm hands it to the handler on WM_DEVICECHANGE.
        private static void DeliverArrival(CableManager manager, Guid interfaceGuid)
        {
            // Takes the manager's private handler and invokes OnPnPEvent on it directly, with an
            // arrival that names an interface GUID and has no device handle.
            PnPMessageHandler handler = (PnPMessageHandler)manager.GetType()
                .GetField("pnpMsgHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            PnPEventArgs e = new PnPEventArgs(PnPEventType.DeviceArrived, PnPEventInformation.InterfaceGUID, interfaceGuid, IntPtr.Zero);

            typeof(PnPMessageHandler).GetMethod("OnPnPEvent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { e });
        }

        [Theory]
        [InlineData("FTDI", "219d0508-57a8-4ff5-97a1-bd86587c6c7e")]
        [InlineData("Teltarex", "5EC78E73-AFDC-465F-B4EC-301E00C42EE8")]
        public void ArrivalReachesManagerChanged(string kind, string interfaceGuid)
        {
            CableManager manager = kind == "FTDI" ? (CableManager)new FTDICableManager() : new TeltarexCableManager();
            int changed = 0;

            manager.Init();
            // Changed is subscribed after Init, so only the delivered arrival is counted and the
            // count must be exactly one.
            manager.Changed += delegate { changed++; };
            DeliverArrival(manager, new Guid(interfaceGuid));

            Assert.Equal(1, changed);
            Assert.NotEmpty(manager.GetConnectedCables());
            manager.ShutDown();
        }

        [Fact]
        public void RefreshOfOneInterfaceGuidKeepsTheOthersDevices()
        {
            ZalteFenDeviceList list = new ZalteFenDeviceList(null);

            list.AddGuid(new Guid("5EC78E73-AFDC-465F-B4EC-301E00C42EE8"), false);
            list.AddGuid(new Guid("219d0508-57a8-4ff5-97a1-bd86587c6c7e"), false);
            list.Refresh();
            // After Refresh with both interface GUIDs registered, exactly one device must be
            // listed.
            Assert.Equal(1, list.Count);
        }

        private static Form PumpAndFindPanel(MainForm main, string serial)
        {
            // Changed is handled through BeginInvoke, so let the message loop run.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // Returns null when no open panel has that title, which lets a test check that a
            // closed panel stays gone.
            return Array.Find(main.MdiChildren, delegate(Form child) { return child is CableForm && child.Text == serial; });
        }

        [Fact]
        public void ArrivalGivesTheMainWindowItsPanel()
        {
            MainForm main = new MainForm();
            main.Show();
            try
            {
                Form panel = PumpAndFindPanel(main, "FTSIM001");
                Assert.NotNull(panel);
                panel.Close();
                Assert.Null(PumpAndFindPanel(main, "FTSIM001"));

                CableManager[] managers = (CableManager[])typeof(MainForm)
                    .GetField("managers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                // The arrival goes to the first manager with the FTDI interface GUID, and the
                // FTSIM001 panel must then open again.
                DeliverArrival(managers[0], new Guid("219d0508-57a8-4ff5-97a1-bd86587c6c7e"));
                Assert.NotNull(PumpAndFindPanel(main, "FTSIM001"));
            }
            finally
            {
                main.Close();
            }
        }
    }
}
