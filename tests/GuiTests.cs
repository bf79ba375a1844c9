/*
 * Drives the tool's windows from xUnit tests without user input. It reaches into their private
 * fields and handlers through reflection, so a test can set a control, call a handler directly and
 * read the result back. Field and Call are the shared reflection helpers. Flush advances a graph
 * buffer and prints its waveform's points, and Play writes an SVF file and runs the download
 * window's worker procedure on the test thread. Window tests pump the message loop before looking
 * at MDI children, and every test closes its forms in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CableInterface.Cable;
using CableInterface.Serial;
using DeviceDatabase;
using GUI;
using GUI.VirtualGraph;
using Teltarex;
using Xunit;

namespace HardwareTool.Tests
{
    /// <summary>
    /// The main window and the download window on the cable stand-ins: the simulated FT2232
    /// (serial FTSIM001) and Teltarex cable (SIM00001), both with the chain of
    /// stubs/jtagchain.conf, XC3S200 (IR 6, IDCODE 0x01414093) then XCF02S (IR 8, 0x05045093).
    /// </summary>
    public class GuiTests
    {
        /// <summary>
        /// Reads a private instance field by name. A missing or renamed field makes GetField return
        /// null, so the test fails with NullReferenceException at run time, not at compile time.
        /// </summary>
        private static object Field(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void Call(object form, string name, params object[] args)
        {
            // Invokes a private instance method by name. Anything the method throws reaches the
            // caller wrapped in TargetInvocationException. Event handlers need their sender and
            // args passed explicitly, as null or EventArgs.Empty.
            form.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        /// <summary>
        /// Flushes a graph buffer of one line and returns what its waveform holds, as
        /// time:level, with d for a dashed point.
        /// </summary>
        private static string Flush(TempBuff buf, Waveform wave, long time)
        {
            buf.AdvanceTo(time);
            string s = "";
            // The points form a linked list that starts after the root element. The loop stops at
            // the element whose next is null, so that final element is left out of the string.
            for (ListElement e = ((ListElement)Field(wave, "root")).next; e.next != null; e = e.next)
                s += " " + e.p.time + ":" + e.p.level + (e.p.linemode == LineMode.Dashed ? "d" : "");
            return s;
        }

        [Fact]
        public void GraphBufferFlushesOnlyPointsItHasAndShortensEveryIdleGap()
        {
            Waveform wave = new Waveform(0.05f, 0.2f);
            TempBuff buf = new TempBuff(1, new Waveform[] { wave });
            // Advancing a buffer that has been given no points adds nothing to the waveform, so
            // both flushes return an empty string.
            Assert.Equal("", Flush(buf, wave, 100));
            Assert.Equal("", Flush(buf, wave, 200));
            // The three samples are 2,000,000,000 time units apart, which are the gaps of about 2
            // s named below. The middle sample is zero and the outer two are one.
            foreach (long t in new long[] { 1000000000, 3000000000, 5000000000 })
                buf.Put(0, new outputPair[] { new outputPair(t, t == 3000000000 ? bit.zero : bit.one) });
            // Two gaps of about 2 s, each drawn dashed and 0.1 s wide.
            string flushed = Flush(buf, wave, 6000000000);
            // Splitting on d and counting the pieces gives the number of dashed points: four for
            // the two gaps.
            Assert.Equal(4, flushed.Split('d').Length - 1);
            // The rise to 1 at the third sample sits at 1,400,000,022, far below 5,000,000,000,
            // because each idle gap was drawn shortened.
            Assert.EndsWith(" 1350000021:0d 1350000022:0 1400000022:0 1400000022:1 1400000032:1", flushed);
            // Advancing to a time before the one already reached throws ApplicationException.
            Assert.Throws<ApplicationException>(delegate() { buf.AdvanceTo(100); });
        }

        [Fact]
        public void InteractiveSourceShowsOneCharacterAtWidth8()
        {
            guiInteractiveSource src = new guiInteractiveSource();
            // With MaxLength 8 the hex text 41 is a single byte, which the key-up handler shows as
            // the ASCII character A.
            src.MaxLength = 8;
            ((TextBox)Field(src, "textHex")).Text = "41";
            Call(src, "textHex_KeyUp", null, null);
            Assert.Equal("A", ((TextBox)Field(src, "textASCII")).Text);
        }

        [Fact]
        public void SerialWindowRestartsTheUsrtReaderWithANewBitCount()
        {
            FTDI.FTDICableManager manager = new FTDI.FTDICableManager();
            manager.Init();
            // Takes the first connected simulated FTDI cable, so Init must have found at least
            // one.
            SerialGUI form = new SerialGUI(manager.GetConnectedCables()[0].getSerialInterface());
            form.Show();
            try
            {
                ((TabControl)Field(form, "tabMode")).SelectedIndex = 1;
                SPISettingsResults res = (SPISettingsResults)Field(form, "CurrentSPISettings");
                res.dataBitNum = 5;
                Call(form, "SPISettingsSaveResults", res);
                // The new bit count must reach the running reader's postprocessing stage, three
                // private fields deep, not only the form's copy of the settings.
                Assert.Equal(5, Field(Field(Field(form, "theSystem"), "diPostprocessing"), "spiDataBitNum"));
            }
            finally
            {
                form.Close();
                manager.ShutDown();
            }
        }

        [Fact]
        public void MainWindowOpensOnePanelPerCable()
        {
            MainForm main = new MainForm();
            main.Show();
            try
            {
                // Changed is handled through BeginInvoke, so let the message loop run.
                for (int i = 0; i < 20; i++)
                {
                    // Twenty passes of 50 ms give the queued handlers about one second to open
                    // their panels.
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                List<string> panels = new List<string>();
                foreach (Form child in main.MdiChildren)
                {
                    if (child is CableForm)
                        panels.Add(child.Text);
                }
                panels.Sort();
                // Each panel's title is its cable's serial. Sorting first means the order in which
                // the managers report their cables does not matter.
                Assert.Equal(new string[] { "FTSIM001", "SIM00001" }, panels);
                // The device database window also opens as an MDI child, next to the cable panels.
                Assert.Contains(main.MdiChildren, delegate(Form child) { return child is JTAGDeviceDatabaseForm; });
            }
            finally
            {
                main.Close();
            }
        }

        /// <summary>
        /// Plays an SVF file through the form's worker (run on this thread) and returns the log.
        /// </summary>
        private static string Play(DownloadForm form, string svfText)
        {
            // A unique temp name keeps runs apart. When the text is null no file is written, so
            // the worker is pointed at a missing file.
            string path = Path.Combine(Path.GetTempPath(), "GuiTests-" + Guid.NewGuid() + ".svf");
            if (svfText != null)
                File.WriteAllText(path, svfText);
            TextBox log = (TextBox)Field(form, "textBox1");
            log.Clear();
            // Sets the file name directly, in place of choosing it through the form.
            form.GetType().GetField("svfFileName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, path);
            // Because the worker runs on this thread, the log is complete by the time it is read.
            Call(form, "ProgrammerThreadProc");
            return log.Text;
        }

        [Fact]
        public void DownloadWindowQueriesChainAndPlaysSvf()
        {
            // A fresh database in a random temp file holds only the two chain devices, so the
            // query can name each of them by its IDCODE.
            JTAGDeviceDatabase db = new JTAGDeviceDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"));
            foreach (string name in new string[] { "XC3S200", "XCF02S" })
            {
                JTAGDeviceData data = new JTAGDeviceData(db);
                data.DeviceName = name;
                data.VendorName = "Xilinx";
                data.InstructionRegisterLength = name == "XC3S200" ? 6 : 8;
                data.DeviceIDCode = name == "XC3S200" ? 0x01414093u : 0x05045093u;
                db.AddDeviceData(data);
            }
            TeltarexCableManager manager = new TeltarexCableManager();
            manager.Init();
            Cable cable = manager.GetConnectedCables()[0];
            DownloadForm form = new DownloadForm(cable.getJtagInterface(db));
            form.Show();
            Thread worker = null;
            Exception error = null;
            try
            {
                // The query writes the device count to the log and fills the combo box with one
                // "name (vendor)" entry per device, in chain order.
                Call(form, "queryButton_Click", null, EventArgs.Empty);
                Assert.Contains("Found 2 device(s)", ((TextBox)Field(form, "textBox1")).Text);
                ComboBox devices = (ComboBox)Field(form, "jtagDevicesBox");
                object[] names = new object[devices.Items.Count];
                devices.Items.CopyTo(names, 0);
                Assert.Equal(new object[] { "XC3S200 (Xilinx)", "XCF02S (Xilinx)" }, names);

                string svf = "STATE RESET;\nSTATE IDLE;\nSIR 6 TDI (09);\nSDR 32 TDI (00000000) TDO ({0}) MASK (0FFFFFFF);\nRUNTEST 10 TCK;\n";
                // With TDO set to the first device's IDCODE the compare passes, the run reports
                // its duration and the progress bar ends at 100.
                Assert.Contains("Configuration is finished. Duration:", Play(form, string.Format(svf, "01414093")));
                Assert.Equal(100, ((ProgressBar)Field(form, "progressBar1")).Value);
                Assert.Contains("line 4.", Play(form, string.Format(svf, "01414094")));
                // A missing file leaves a log that starts with Error:, and nothing is thrown out
                // of the worker.
                Assert.StartsWith("Error:", Play(form, null));

                // Closing the window while a run is still going stops the run before the cable.
                ThreadStart run = (ThreadStart)Delegate.CreateDelegate(typeof(ThreadStart), form,
                    form.GetType().GetMethod("ProgrammerThreadProc", BindingFlags.Instance | BindingFlags.NonPublic));
                // Any exception other than an abort is kept so it can be checked on the test
                // thread after Join. An abort is not counted as a failure.
                worker = new Thread(delegate() { try { run(); } catch (ThreadAbortException) { } catch (Exception ex) { error = ex; } });
                // Storing the thread in programmerThread lets the form's close handling find the
                // running worker.
                form.GetType().GetField("programmerThread", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, worker);
                worker.Start();
            }
            finally
            {
                form.Close();
            }
            // After the close, the worker must finish within ten seconds, no exception may have
            // escaped it, and the cable's JTAG mode must be available again.
            Assert.True(worker.Join(10000));
            Assert.Null(error);
            Assert.Equal(CableModeStatus.Available, cable.getCableStatus()[(int)CableInterface.Cable.Mode.JTAG]);
        }
    }
}
