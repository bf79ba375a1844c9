/*
 * Drives JTAG programming from a dockable form. The query button opens the cable with chain
 * detection, lists each device's name and vendor, then closes it. Choosing a file starts a
 * background thread. For .bit or .jed files, that thread writes a batch command file, runs the
 * vendor tool to turn the file into an SVF in the working directory, then loads the SVF and plays
 * it through the shared IJTAG object. The file name, device index and file-kind flags are set on
 * the UI thread before the thread starts. Every later update to the log, progress bar or buttons
 * goes through the Invoke wrappers below.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using WeifenLuo.WinFormsUI.Docking;
using CableInterface.JTAG;
using SVF;

namespace GUI
{
	public class DownloadForm : DockContent
	{
		#region Wrappers for events

		private delegate void EnablecontrolDelegate(Control control, bool enabled);

		/// <summary>
		/// When called from the worker, this hops to the UI thread with Invoke. Invoke blocks until
		/// the change is applied, so the finally block re-enables controls in the order it lists
		/// them.
		/// </summary>
		private void EnableControl(Control control, bool enabled)
		{
			if (control.InvokeRequired)
			{
				EnablecontrolDelegate d = new EnablecontrolDelegate(EnableControl);
				Invoke(d, new object[] { control, enabled });
				return;
			}
			control.Enabled = enabled;
		}

		/// <summary>
		/// Reuses the (Control, bool) delegate shape. The abort button has the same location and
		/// size as the configure button, so bringing it forward or sending it back decides which of
		/// the two the user sees and clicks.
		/// </summary>
		private void SendControl(Control control, bool forward)
		{
			if (control.InvokeRequired)
			{
				EnablecontrolDelegate d = new EnablecontrolDelegate(SendControl);
				Invoke(d, new object[] { control, forward });
				return;
			}
			if (forward)
				control.BringToFront();
			else
				control.SendToBack();
		}

		private delegate void WriteMessageDelegate(TextBox textBox, string message);

		private delegate void MessageDelegate(string message);

		/// <summary>
		/// Lets the worker thread append to any log text box.
		/// </summary>
		private void WriteMessage(TextBox textBox, string message)
		{
			if (textBox.InvokeRequired)
			{
				WriteMessageDelegate d = new WriteMessageDelegate(WriteMessage);
				Invoke(d, new object[] { textBox, message });
				return;
			}
			textBox.AppendText(message);
		}

		/// <summary>
		/// SVFFile raises this from the worker while Process runs. Values above 100 are capped
		/// because ProgressBar.Value throws outside its default 0 to 100 range, so a report of 103
		/// shows as 100.
		/// </summary>
		private void SVFProgressEventHandler(object sender, SVFProgressEventArgs e)
		{
			if (this.progressBar1.InvokeRequired)
			{
				SVFProgressEventDelegate d = new SVFProgressEventDelegate(SVFProgressEventHandler);
				Invoke(d, new object[] { sender, e});
				return;
			}
			if (e.Percent <= 100)
				this.progressBar1.Value = e.Percent;
			else
				this.progressBar1.Value = 100;
		}

		#endregion

		/// <summary>
		/// Holds the user's chosen file until the worker swaps in the path of the converted SVF. It
		/// is empty until a file is picked.
		/// </summary>
		private string svfFileName = "";
		/// <summary>
		/// Captured once at construction. The conversions reset the process current directory to
		/// this folder before writing, because the file dialog can move the current directory.
		/// </summary>
		private string workingDirectory;
		/// <summary>
		/// Copied from the combo box on the UI thread so the worker never reads the control.
		/// </summary>
		private int selectedDevice;
		private Thread programmerThread;
		private IJTAG jtag;
		/// <summary>
		/// Reset for every chosen file. When both flags are false, the file is loaded as SVF
		/// unchanged.
		/// </summary>
		private bool isBitFile = false;
		private bool isJedFile = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.GroupBox jtagBox;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.ComboBox jtagDevicesBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button configureButton;
		private System.Windows.Forms.Button queryButton;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button buttonClear;
		private System.Windows.Forms.Button buttonAbort;

		/// <summary>
		/// The query handler and the worker share the same IJTAG instance. Each of them opens it
		/// and closes it around its own use.
		/// </summary>
		internal DownloadForm(IJTAG jtag)
		{
			InitializeComponent();
			workingDirectory = System.IO.Directory.GetCurrentDirectory();
			this.jtag = jtag;
		}

		private void queryButton_Click(object sender, EventArgs e)
		{
			string jtagDeviceName;

			try
			{
				this.jtag.DetectJTAGChain = true;
				this.jtag.Open();
				textBox1.AppendText("Found " + this.jtag.DeviceCount.ToString() + " device(s) in the JTAG chain.\r\n");
				jtagDevicesBox.Enabled = this.jtag.DeviceCount > 0;
				jtagDevicesBox.BeginUpdate();
				this.jtagDevicesBox.Items.Clear();
				for (int i = 0; i < this.jtag.DeviceCount; i++)
				{
					jtagDeviceName = this.jtag[i].DeviceName + " (" + this.jtag[i].VendorName + ")";
					jtagDevicesBox.Items.Add(jtagDeviceName);
				}
				jtagDevicesBox.EndUpdate();
				if (this.jtag.DeviceCount > 0)
					jtagDevicesBox.SelectedIndex = 0;
				configureButton.Enabled = this.jtag.DeviceCount > 0;
				this.jtag.Close();
			}
			catch (Exception ex)
			{
				textBox1.AppendText("Error: " + ex.Message + "\r\n");
				configureButton.Enabled = false;
				jtagDevicesBox.Enabled = false;
				this.jtagDevicesBox.Items.Clear();
				this.jtag.Close();
			}
		}

		/// <summary>
		/// Runs on the UI thread. It classifies the file, disables the command controls, then hands
		/// off to the worker, which re-enables them when it finishes.
		/// </summary>
		private void configureButton_Click(object sender, EventArgs e)
		{
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.openFileDialog1.Filter = "All configuration files (*.svf, *.bit, *.jed)|*.svf;*.bit;*.jed|SVF files (*.svf)|*.svf|BIT files (*.bit)|*.bit|JEDEC files (*.jed)|*.jed|All files (*.*)|*.*";
			DialogResult openResult = this.openFileDialog1.ShowDialog(this);
			if (openResult == DialogResult.OK)
			{
				svfFileName = this.openFileDialog1.FileName;
				int len = svfFileName.Length;

				isBitFile = false;
				isJedFile = false;

				// Only the last three characters are compared, case-insensitively. So "top.BIT"
				// sets isBitFile and "cpld.Jed" sets isJedFile.
				if (Char.ToLower(svfFileName[len - 3]) == 'b' &&
					Char.ToLower(svfFileName[len - 2]) == 'i' &&
					Char.ToLower(svfFileName[len - 1]) == 't')
				{
					isBitFile = true;
				}

				if (Char.ToLower(svfFileName[len - 3]) == 'j' &&
					Char.ToLower(svfFileName[len - 2]) == 'e' &&
					Char.ToLower(svfFileName[len - 1]) == 'd')
				{
					isJedFile = true;
				}

				progressBar1.Value = 0;

				selectedDevice = this.jtagDevicesBox.SelectedIndex;

				// Disable command buttons.
				this.queryButton.Enabled = false;
				this.jtagDevicesBox.Enabled = false;
				this.configureButton.Enabled = false;

				// A background thread does not keep the process alive if the application exits
				// during programming.
				this.programmerThread = new Thread(new ThreadStart(ProgrammerThreadProc));
				this.programmerThread.IsBackground = true;
				this.programmerThread.Start();
			}
		}

		/// <summary>
		/// Order matters here: the cable options are set before Open, SelectedDevice is set after
		/// it, and any conversion finishes before Load. Errors and aborts are logged, and the
		/// finally block always restores the UI and releases the cable.
		/// </summary>
		private void ProgrammerThreadProc()
		{
			SVFFile svf = new SVFFile();
			svf.ProgressChanged += new SVFProgressEventDelegate(this.SVFProgressEventHandler);

			SendControl(buttonAbort, true);

			try
			{
				jtag.DetectJTAGChain = true;
				jtag.InstructionLengthCheck = true;
				jtag.StableStateCheck = true;
				jtag.StateTransitionBeforeShift = true;
				jtag.StateTransitionAfterShift = true;
				jtag.TDOMode = TDOMode.Verify;
				jtag.TimeOut = -1;
                jtag.Open();
				jtag.SelectedDevice = selectedDevice;


				DateTime startTime = DateTime.Now;

				if(isBitFile)
				{
					Bit2Svf();
					// The command file tells the tool to write bit2svf.svf into the current
					// directory. Bit2Svf set that directory to workingDirectory, so this full path
					// points at the tool's output.
					svfFileName = workingDirectory + "\\bit2svf.svf";
				}

				if (isJedFile)
				{
					Jed2Svf();
					svfFileName = workingDirectory + "\\jed2svf.svf";
				}

				svf.Load(this.svfFileName);
				svf.Process(this.jtag);

				DateTime endTime = DateTime.Now;

				// The "0.##" format keeps at most two decimals, so a 7.0 s run prints "7" and 12.3
				// s prints "12.3".
				this.WriteMessage(textBox1, "Configuration is finished. Duration: " + (endTime - startTime).TotalSeconds.ToString("0.##") + " s.\r\n");
			}
			catch (ThreadAbortException)
			{
				this.WriteMessage(this.textBox1, "Error: configuration is aborted.\r\n");
			}
			catch (Exception ex)
			{
				this.WriteMessage(textBox1, "Error: " + ex.Message + "\r\n");
			}
			finally
			{
				SendControl(buttonAbort, false);
				this.EnableControl(this.queryButton, true);
				this.EnableControl(this.jtagDevicesBox, true);
				this.EnableControl(this.configureButton, true);
				if(this.jtag != null)
					this.jtag.Close();

				// Delete temporary files.
				if (isBitFile || isJedFile)
				{
					if (File.Exists("bit2svf.cmd"))
						File.Delete("bit2svf.cmd");

					if (File.Exists("bit2svf.svf"))
						File.Delete("bit2svf.svf");

					if (File.Exists("jed2svf.cmd"))
						File.Delete("jed2svf.cmd");

					if (File.Exists("jed2svf.svf"))
						File.Delete("jed2svf.svf");

					if (File.Exists("_impact.cmd"))
						File.Delete("_impact.cmd");

					if (File.Exists("_impactbatch.log"))
						File.Delete("_impactbatch.log");
				}
			}
		}

		/// <summary>
		/// Calls ShutDown on the shared cable object when the form closes. A run still in progress
		/// is aborted first, and the form keeps handling the worker's Invoke calls until it ends.
		/// </summary>
		private void DownloadForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (programmerThread != null && programmerThread.IsAlive)
			{
				programmerThread.Abort();
				while (!programmerThread.Join(10))
					Application.DoEvents();
			}
			if (jtag != null)
				jtag.ShutDown();
		}

		private void buttonClear_Click(object sender, EventArgs e)
		{
			textBox1.Clear();
		}

		/// <summary>
		/// Same as WriteMessage but always writes to textBox1. GetXilinxPath and both conversions
		/// call it from the worker thread.
		/// </summary>
		private void UpdateMessages(string message)
		{
			if (textBox1.InvokeRequired)
			{
				MessageDelegate d = new MessageDelegate(UpdateMessages);
				this.Invoke(d, new object[] { message });
				return;
			}
			textBox1.AppendText(message);
		}

		/// <summary>
		/// First reads the default value of a registry open command. It takes the text between the
		/// opening quote and the last backslash before the closing quote. For "\"C:\A\bin\x.exe\"
		/// %1" the last backslash is at index 9, so Substring(1, 8) gives C:\A\bin. If that fails
		/// it falls back to the XILINX environment variable. Otherwise it throws, and the worker
		/// logs the message.
		/// </summary>
		private string GetXilinxPath()
		{
			string xilinxPath = null;

			string openCommandKey = @"HKEY_CLASSES_ROOT\isefile\shell\open\Command";
			string openCommand = Microsoft.Win32.Registry.GetValue(openCommandKey, "", null) as string;

			if (openCommand != null)
			{
				int lastSlash = 0;

				for (int i = 1; i < openCommand.Length; i++)
				{
					if (openCommand[i] == '\\')
						lastSlash = i;

					if (openCommand[i] == '"')
						break;
				}

				xilinxPath = openCommand.Substring(1, lastSlash - 1);
				UpdateMessages("Found Xilinx path in the registry: " + xilinxPath + "\r\n\r\n");
				return xilinxPath;
			}

			xilinxPath = Environment.GetEnvironmentVariable("XILINX");
			if (xilinxPath != null)
			{
				UpdateMessages("Found Xilinx path in the XILINX environment variable: " + xilinxPath + "\r\n\r\n");
				return xilinxPath;
			}

			throw new Exception("Xilinx path not found. Check the value of the XILINX environment variable.");
		}

		/// <summary>
		/// Writes a batch command file that loads the chosen file as device 1 and sends the
		/// programming sequence to an SVF file instead of a cable. It then runs the tool hidden and
		/// logs its console output. Standard output is read to the end before WaitForExit so a full
		/// output pipe cannot stall the child process.
		/// </summary>
		private void Bit2Svf()
		{
			UpdateMessages("Running the Xilinx iMPACT for BIT to SVF conversion...\r\n");

			System.IO.Directory.SetCurrentDirectory(workingDirectory);
		
			// Create a command file for the Xilinx iMPACT tool.
			System.IO.StreamWriter f = new System.IO.StreamWriter("bit2svf.cmd", false, Encoding.ASCII);

			f.WriteLine("setPreference -pref StartupClock:AUTO_CORRECTION");
			f.WriteLine("setPreference -pref AutoSignature:FALSE");
			f.WriteLine("setPreference -pref KeepSVF:FALSE");
			f.WriteLine("setPreference -pref ConcurrentMode:FALSE");
			f.WriteLine("setPreference -pref UseHighz:FALSE");
			f.WriteLine("setPreference -pref ConfigOnFailure:STOP");
			f.WriteLine("setPreference -pref UserLevel:NOVICE");
			f.WriteLine("setPreference -pref MessageLevel:DETAILED");
			f.WriteLine("setPreference -pref svfUseTime:TRUE");
			f.WriteLine("setMode -bs");
			f.WriteLine("setMode -bs");
			f.WriteLine("setCable -port svf -file \"bit2svf.svf\"");
			// svfFileName still holds the user's file here, because the worker replaces it only
			// after this method returns.
			f.WriteLine("addDevice -p 1 -file \"" + svfFileName + "\"");
			f.WriteLine();
			f.WriteLine("Program -p 1 -defaultVersion 0");
			f.WriteLine("quit");
			f.Close();

			// Find iMPACT path.
			string xilinxPath = GetXilinxPath();
			// A base path such as D:\Tools becomes D:\Tools\ISE\bin\nt. A path that already ends
			// with that suffix is kept as it is.
			if (!xilinxPath.EndsWith("\\ISE\\bin\\nt"))
				xilinxPath += "\\ISE\\bin\\nt";

			// Start iMPACT process.
			System.Diagnostics.Process impact = new System.Diagnostics.Process();

			impact.StartInfo.FileName = xilinxPath + "\\impact.exe";
			impact.StartInfo.Arguments = "-batch bit2svf.cmd";
			impact.StartInfo.UseShellExecute = false;
			impact.StartInfo.CreateNoWindow = true;
			impact.StartInfo.RedirectStandardOutput = true;
			impact.Start();
			string impactOutput = impact.StandardOutput.ReadToEnd();
			impact.WaitForExit();

			UpdateMessages(impactOutput);
			UpdateMessages("\r\n\r\n");
		}

		/// <summary>
		/// Same steps as Bit2Svf, using the jed2svf command and output names.
		/// </summary>
		private void Jed2Svf()
		{
			UpdateMessages("Running the Xilinx iMPACT for JED to SVF conversion...\r\n");

			System.IO.Directory.SetCurrentDirectory(workingDirectory);

			// Create a command file for the Xilinx iMPACT tool.
			System.IO.StreamWriter f = new System.IO.StreamWriter("jed2svf.cmd", false, Encoding.ASCII);

			f.WriteLine("setPreference -pref StartupClock:AUTO_CORRECTION");
			f.WriteLine("setPreference -pref AutoSignature:FALSE");
			f.WriteLine("setPreference -pref KeepSVF:FALSE");
			f.WriteLine("setPreference -pref ConcurrentMode:FALSE");
			f.WriteLine("setPreference -pref UseHighz:FALSE");
			f.WriteLine("setPreference -pref ConfigOnFailure:STOP");
			f.WriteLine("setPreference -pref UserLevel:NOVICE");
			f.WriteLine("setPreference -pref MessageLevel:DETAILED");
			f.WriteLine("setPreference -pref svfUseTime:TRUE");
			f.WriteLine("setMode -bs");
			f.WriteLine("setMode -bs");
			f.WriteLine("setCable -port svf -file \"jed2svf.svf\"");
			f.WriteLine("addDevice -p 1 -file \"" + svfFileName + "\"");
			f.WriteLine();
			f.WriteLine("Program -p 1 -defaultVersion 0");
			f.WriteLine("quit");
			f.Close();

			// Find iMPACT path.
			String xilinxPath = GetXilinxPath();
			if (!xilinxPath.EndsWith("\\ISE\\bin\\nt"))
				xilinxPath += "\\ISE\\bin\\nt";

			// Start iMPACT process.
			System.Diagnostics.Process impact = new System.Diagnostics.Process();

			impact.StartInfo.FileName = xilinxPath + "\\impact.exe";
			impact.StartInfo.Arguments = "-batch jed2svf.cmd";
			impact.StartInfo.UseShellExecute = false;
			impact.StartInfo.CreateNoWindow = true;
			impact.StartInfo.RedirectStandardOutput = true;
			impact.Start();
			string impactOutput = impact.StandardOutput.ReadToEnd();
			impact.WaitForExit();

			UpdateMessages(impactOutput);
			UpdateMessages("\r\n\r\n");
		}

		/// <summary>
		/// The abort button is brought forward only while the worker runs, so this normally acts on
		/// a started thread. The thread's catch and finally blocks then log the abort and restore
		/// the controls.
		/// </summary>
		private void buttonAbort_Click(object sender, EventArgs e)
		{
			if (programmerThread.IsAlive)
				programmerThread.Abort();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadForm));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.buttonClear = new System.Windows.Forms.Button();
			this.jtagBox = new System.Windows.Forms.GroupBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.jtagDevicesBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.configureButton = new System.Windows.Forms.Button();
			this.queryButton = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.buttonAbort = new System.Windows.Forms.Button();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.jtagBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.buttonClear);
			this.splitContainer1.Panel1.Controls.Add(this.jtagBox);
			this.splitContainer1.Panel1MinSize = 135;
			this.splitContainer1.Panel2.Controls.Add(this.textBox1);
			this.splitContainer1.Size = new System.Drawing.Size(685, 516);
			this.splitContainer1.SplitterDistance = 135;
			this.splitContainer1.TabIndex = 0;
			// 
			// buttonClear
			// 
			this.buttonClear.Location = new System.Drawing.Point(32, 109);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 23);
			this.buttonClear.TabIndex = 6;
			this.buttonClear.Text = "Clear Log";
			this.buttonClear.UseVisualStyleBackColor = true;
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// jtagBox
			// 
			this.jtagBox.Controls.Add(this.progressBar1);
			this.jtagBox.Controls.Add(this.jtagDevicesBox);
			this.jtagBox.Controls.Add(this.label1);
			this.jtagBox.Controls.Add(this.configureButton);
			this.jtagBox.Controls.Add(this.queryButton);
			this.jtagBox.Controls.Add(this.buttonAbort);
			this.jtagBox.Location = new System.Drawing.Point(12, 12);
			this.jtagBox.Name = "jtagBox";
			this.jtagBox.Size = new System.Drawing.Size(662, 92);
			this.jtagBox.TabIndex = 5;
			this.jtagBox.TabStop = false;
			this.jtagBox.Text = "JTAG";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(20, 55);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(627, 23);
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			this.progressBar1.TabIndex = 5;
			// 
			// jtagDevicesBox
			// 
			this.jtagDevicesBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.jtagDevicesBox.Enabled = false;
			this.jtagDevicesBox.FormattingEnabled = true;
			this.jtagDevicesBox.Location = new System.Drawing.Point(231, 26);
			this.jtagDevicesBox.Name = "jtagDevicesBox";
			this.jtagDevicesBox.Size = new System.Drawing.Size(205, 21);
			this.jtagDevicesBox.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label1.Location = new System.Drawing.Point(228, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(137, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Devices in the JTAG chain:";
			// 
			// configureButton
			// 
			this.configureButton.Enabled = false;
			this.configureButton.Location = new System.Drawing.Point(458, 26);
			this.configureButton.Name = "configureButton";
			this.configureButton.Size = new System.Drawing.Size(189, 23);
			this.configureButton.TabIndex = 2;
			this.configureButton.Text = "Configure the selected device...";
			this.configureButton.UseVisualStyleBackColor = true;
			this.configureButton.Click += new System.EventHandler(this.configureButton_Click);
			// 
			// queryButton
			// 
			this.queryButton.Location = new System.Drawing.Point(20, 26);
			this.queryButton.Name = "queryButton";
			this.queryButton.Size = new System.Drawing.Size(192, 23);
			this.queryButton.TabIndex = 1;
			this.queryButton.Text = "Query JTAG chain";
			this.queryButton.UseVisualStyleBackColor = true;
			this.queryButton.Click += new System.EventHandler(this.queryButton_Click);
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.White;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox1.Size = new System.Drawing.Size(685, 377);
			this.textBox1.TabIndex = 1;
			this.textBox1.WordWrap = false;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// buttonAbort
			// 
			this.buttonAbort.Location = new System.Drawing.Point(458, 26);
			this.buttonAbort.Name = "buttonAbort";
			this.buttonAbort.Size = new System.Drawing.Size(189, 23);
			this.buttonAbort.TabIndex = 6;
			this.buttonAbort.Text = "Abort";
			this.buttonAbort.UseVisualStyleBackColor = true;
			this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
			// 
			// DownloadForm
			// 
			this.ClientSize = new System.Drawing.Size(685, 516);
			this.Controls.Add(this.splitContainer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DownloadForm";
			this.TabText = "Download";
			this.Text = "Download";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadForm_FormClosing);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.jtagBox.ResumeLayout(false);
			this.jtagBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
