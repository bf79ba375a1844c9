/*
 * The main window, an MDI container. It loads the JTAG device database and shows its window,
 * starts the FTDI and Teltarex cable managers and keeps one CableForm per connected cable. Every
 * DockContent (the database window, the cable panels and the windows they launch) is shown as an
 * MDI child, as DockPanel 3.1.1 ships no theme to dock them with. The managers raise Changed from
 * other threads and from inside closing windows, so the resync always runs later on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using CableInterface.Cable;

namespace GUI
{
    public class MainForm : Form
    {
        private DeviceDatabase.JTAGDeviceDatabase devDB;
        private CableManager[] managers;
        private Dictionary<Cable, CableForm> cableForms = new Dictionary<Cable, CableForm>();
        private bool shuttingDown = false;

        public MainForm()
        {
            this.IsMdiContainer = true;
            this.ClientSize = new System.Drawing.Size(1024, 720);
            this.Text = "HardwareTool";
            devDB = new DeviceDatabase.JTAGDeviceDatabase();
            managers = new CableManager[] { new FTDI.FTDICableManager(), new Teltarex.TeltarexCableManager() };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ShowContent(new DeviceDatabase.JTAGDeviceDatabaseForm(devDB));

            foreach (CableManager manager in managers)
            {
                // Subscribed before Init, which may already report the cables.
                manager.Changed += new ChangedDelegate(manager_Changed);
                manager.Init();
            }
            SyncCables();
        }

        private void ShowContent(DockContent content)
        {
            content.MdiParent = this;
            content.Show();
        }

        private void cableForm_FormLaunched(DockContent theForm, DockState state, bool split, DockAlignment alignment, double proportion)
        {
            ShowContent(theForm);
        }

        private void manager_Changed()
        {
            if (IsHandleCreated && !shuttingDown)
                BeginInvoke(new MethodInvoker(SyncCables));
        }

        /// <summary>
        /// Closes the panels of cables that left, opens one for each new cable and refreshes the
        /// others.
        /// </summary>
        private void SyncCables()
        {
            if (shuttingDown)
                return;
            List<Cable> connected = new List<Cable>();
            foreach (CableManager manager in managers)
                connected.AddRange(manager.GetConnectedCables());

            foreach (Cable cable in new List<Cable>(cableForms.Keys))
            {
                if (!connected.Contains(cable))
                    cableForms[cable].Close();
            }
            foreach (Cable cable in connected)
            {
                CableForm form;
                if (cableForms.TryGetValue(cable, out form))
                {
                    form.RefreshGUI();
                    continue;
                }
                form = new CableForm(cable, devDB);
                form.FormLaunched += new FormLaunchedDelegate(cableForm_FormLaunched);
                form.FormClosed += new FormClosedEventHandler(cableForm_FormClosed);
                cableForms.Add(cable, form);
                ShowContent(form);
                form.Enable();
                form.RefreshGUI();
            }
        }

        private void cableForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            cableForms.Remove(((CableForm)sender).theCable);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            shuttingDown = true;
            foreach (CableForm form in new List<CableForm>(cableForms.Values))
                form.ShutDown();
            foreach (CableManager manager in managers)
            {
                manager.Changed -= new ChangedDelegate(manager_Changed);
                manager.ShutDown();
            }
            base.OnFormClosing(e);
        }
    }
}
