/*
 * Runs a docked Windows Forms window for driving a bit-banged synchronous serial link by hand. It
 * sets the clock frequency, drives or pulses the CLK and RST lines, and sends and receives data in
 * MOSI-MISO (DODI) mode or USRT mode, either interactively or through files. The constructor
 * builds the graph over panel1 and hands it to the Serial.Serial object that every line action
 * goes through; reset() then loads the cable's frequency domains and starts an interactive DODI
 * read. Tab handlers set CommMode, OutInteraction and InInteraction, and UpdateControls redraws
 * from those and the two ProcessState fields. The two settings windows report back through
 * DODISettingsSaveResults and SPISettingsSaveResults, which choose the matching sync configuration
 * and restart the interactive reader when needed.
 */
namespace GUI {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using WeifenLuo.WinFormsUI.Docking;

	/// <summary>
	/// The form keeps all mode and busy state in its own fields and re-derives the tab selection
	/// and overlays from them in UpdateControls after every change.
	/// </summary>
	public class SerialGUI: DockContent {
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button buttonClockLow;
        private System.Windows.Forms.Button buttonClockHigh;
        private System.Windows.Forms.NumericUpDown numericClockPulse;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button buttonClockPulse;
        private System.Windows.Forms.Button buttonClockStart;
        private System.Windows.Forms.Button buttonClockStop;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox comboFreqMode;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textFreq;
        private System.Windows.Forms.Button buttonSet;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Button buttonRSTLow;
        private System.Windows.Forms.Button buttonRSTHigh;
        private System.Windows.Forms.Button buttonResetPulse;
        private System.Windows.Forms.NumericUpDown numericResetPulseLength;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TabControl tabMode;
        private System.Windows.Forms.TabPage tabDODI;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabControl tabDOSource;
        private System.Windows.Forms.TabPage tabDOInteractive;
        private System.Windows.Forms.ComboBox comboDOFunction;
        private System.Windows.Forms.NumericUpDown numericDoGap;
        private System.Windows.Forms.GroupBox groupDataOut;
        private guiInteractiveSource guiInteractiveSourceDODI;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown numericDoNum;
        private System.Windows.Forms.Button buttonDoSend;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Button buttonDOHigh;
        private System.Windows.Forms.Button buttonDOLow;
        private System.Windows.Forms.TabPage tabDOFile;
        private System.Windows.Forms.Button buttonDOFileSend;
        private guiFileSource guiFileSourceDODI;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TabControl tabDIDestination;
        private System.Windows.Forms.TabPage tabDIInteractive;
        private System.Windows.Forms.GroupBox groupDataIn;
        private guiInteractiveDestination guiInteractiveDestinationDODI;
        private System.Windows.Forms.TabPage tabDIFile;
        private System.Windows.Forms.Button buttonDIFileReceive;
        private System.Windows.Forms.Button buttonDIFileReceiveStop;
        private guiFileDestination guiFileDestinationDODI;
        private System.Windows.Forms.TabPage tabSPI;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.TabControl tabRXDestination;
        private System.Windows.Forms.TabPage tabRXInteractive;
        private System.Windows.Forms.GroupBox groupCharacterIn;
        private guiInteractiveDestination guiInteractiveDestinationUSRT;
        private System.Windows.Forms.TabPage tabRXFile;
        private System.Windows.Forms.LinkLabel linkRXSetToUSRT;
        private System.Windows.Forms.Button buttonRXFileAction;
        private guiFileDestination guiFileDestinationUSRT;
        private System.Windows.Forms.TabControl tabTXSource;
        private System.Windows.Forms.TabPage tabTXInteractive;
        private System.Windows.Forms.NumericUpDown numericTXGap;
        private System.Windows.Forms.GroupBox groupCharacterOut;
        private guiInteractiveSource guiInteractiveSourceUSRT;
        private System.Windows.Forms.NumericUpDown numericTXNum;
        private System.Windows.Forms.Button buttonTXSend;
        private System.Windows.Forms.TabPage tabTXFile;
        private System.Windows.Forms.LinkLabel linkTXSetToUSRT;
        private System.Windows.Forms.Button buttonTXFileSend;
        private guiFileSource guiFileSourceUSRT;
        private System.Windows.Forms.PictureBox pictureTabModeDisablerUSRT;
        private System.Windows.Forms.PictureBox pictureTabOutputDisablerFromFile;
        private System.Windows.Forms.PictureBox pictureTabOutputDisablerInteractive;
        private System.Windows.Forms.PictureBox pictureTabInputDisablerToFile;
        private System.Windows.Forms.PictureBox pictureTabInputDisablerInteractive;
        private System.Windows.Forms.PictureBox pictureTabModeDisablerDODI;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.HScrollBar hScrollPos;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.HScrollBar hScrollZoom;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.CheckBox checkGraph;
        private System.Windows.Forms.CheckBox checkGrid;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonDoCancel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.LinkLabel linkCommSettings;

        /// <summary>
        /// Every line action, transfer and read goes through this object; it is created in the
        /// constructor and shut down when the form closes.
        /// </summary>
        private Serial.Serial theSystem;
        /// <summary>
        /// Cached by reset() from theSystem; its domains are indexed by
        /// comboFreqMode.SelectedIndex, since the combo is filled from the same array in the same
        /// order.
        /// </summary>
        private CableInterface.Serial.Specifications specs;
        public CableInterface.Serial.Graph theGraph;
        /// <summary>
        /// Remembers whether the graph was on before a frequency above 50 Hz forced it off, so
        /// buttonSet_Click can turn it back on when the frequency drops again.
        /// </summary>
        private bool GraphWasEnabled;
        private Mode CommMode;
        /// <summary>
        /// Shared by the MOSI-MISO and USRT output tabs; whichever source tab changed last sets it,
        /// and UpdateControls applies it to the tab of the current mode.
        /// </summary>
        private Interaction OutInteraction;
        /// <summary>
        /// Shared by both modes' input tabs in the same way as OutInteraction.
        /// </summary>
        private Interaction InInteraction;
        /// <summary>
        /// Busy only between the two UpdateControls calls in a send handler; while it is Busy, the
        /// overlays cover the tab headers.
        /// </summary>
        private ProcessState OutProcessState;
        /// <summary>
        /// Busy from the start of a file receive until the same button is clicked again.
        /// </summary>
        private ProcessState InProcessState;
        /// <summary>
        /// Last results saved from the MOSI-MISO settings window; they are re-applied whenever the
        /// mode tab switches back to MOSI-MISO.
        /// </summary>
        private DODISettingsResults CurrentDODISettings;
        /// <summary>
        /// Last results saved from the USRT settings window; the USRT send and read calls take
        /// their bit count, parity and frame check from here.
        /// </summary>
        private SPISettingsResults CurrentSPISettings;
        private SPISettings theSPISettings;
        private DODISettings theDODISettings;

        /// <summary>
        /// Parameterless constructor for the designer; it builds the controls but no serial system,
        /// graph or settings.
        /// </summary>
        public SerialGUI() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        /// <summary>
        /// Runtime constructor; the order matters because each step uses objects made by the one
        /// before it.
        /// </summary>
        internal SerialGUI(CableInterface.Serial.SerialInterface si) {
			InitializeComponent();

            // The designer sets MaxLength to 16 on both interactive sources; this lowers the USRT
            // one to 8, and SPISettingsSaveResults later sets it to dataBitNum.
            guiInteractiveSourceDODI.MaxLength = 16;
            guiInteractiveSourceUSRT.MaxLength = 8;

            // Each settings window gets a delegate back into this form, so saving in the window
            // calls the matching SaveResults method here.
            theDODISettings = new DODISettings(new DODISettings.SaveResultsDelegate(DODISettingsSaveResults));
            theSPISettings = new SPISettings(new SPISettings.SaveResultsDelegate(SPISettingsSaveResults));

            
            // The graph draws into panel1 and reads the zoom and position scroll bars and the grid
            // check box directly.
            theGraph = new VirtualGraph.VirtualGraph(panel1, hScrollZoom, hScrollPos, checkGrid);
            GraphWasEnabled = checkGraph.Checked;

            // The serial system gets the graph so it can plot line activity, which is why the
            // graph has to exist first.
            theSystem = new Serial.Serial(si, theGraph);
            // Errors from the serial system arrive in errorProc, which shows the message and
            // closes the form.
            theSystem.Error += new CableInterface.Serial.errorProcDelegate(this.errorProc);
            
            // These must exist before reset(), because reset() passes CurrentDODISettings straight
            // to DODISettingsSaveResults.
            CurrentDODISettings = new DODISettingsResults();
            CurrentDODISettings.reset();

            CurrentSPISettings = new SPISettingsResults();
            CurrentSPISettings.reset();

            reset();
        }

        /// <summary>
        /// May be raised on the cable's I/O thread, so it is handed to the form's thread; closing
        /// the form shuts the graph and the serial system down in SerialGUI_FormClosing.
        /// </summary>
        private void errorProc(Exception ex) {
            // BeginInvoke queues the call and returns at once, so the thread that raised the error
            // is not held up by the message box.
            if (InvokeRequired) {
                BeginInvoke(new CableInterface.Serial.errorProcDelegate(errorProc), new object[] { ex });
                return;
            }
            MessageBox.Show(ex.Message, "Error!");
            // Closing raises FormClosing, which shuts down the graph and the serial system.
            this.Close();
        }

        /// <summary>
        /// Applies newly saved USRT settings: the chosen edges select a sync configuration, the
        /// source and destination controls get any changed bit order, and the interactive reader
        /// restarts when the frame format changed.
        /// </summary>
        private void SPISettingsSaveResults(SPISettingsResults res) {
            // Set only when a running interactive read has to restart with the new frame format;
            // the restart waits until the new results are stored.
            bool ReadNew = false;
            if (CommMode == Mode.USRT) {

                // update the channel configuration
                int curConfig = theSystem.getSyncConfig();
                // Starts from the configuration now active in the selected frequency domain, so
                // every line except ext and di keeps its present edge.
                CableInterface.Serial.SyncConfig sconfig = specs.domains[comboFreqMode.SelectedIndex].configs[curConfig];
                CableInterface.Serial.SyncConfig newConfig = new CableInterface.Serial.SyncConfig();
                newConfig.lines = new CableInterface.Serial.edge[sconfig.lines.Length];

                for (int i = 0; i < sconfig.lines.Length; i++) {
                    newConfig.lines[i] = sconfig.lines[i];
                }
                // The output and input lines take their own edges, as in MOSI-MISO mode. With the
                // input on the output's edge, it would read each bit one clock late.
                newConfig.lines[(int)CableInterface.Serial.line.ext] = res.DOedge;
                newConfig.lines[(int)CableInterface.Serial.line.di] = res.DIedge;

                // Left at 0 when no configuration matches. For example, if the domain lists
                // configs A, B and C and the new lines equal C on every line, the loop stops at i
                // = 2; if none matches, config 0 is used.
                int newConfigNum = 0;
                for (int i = 0; i < specs.domains[comboFreqMode.SelectedIndex].configs.Length; i++) {
                    bool matches = true;
                    for (int j = 0; j < specs.domains[comboFreqMode.SelectedIndex].configs[i].lines.Length; j++) {
                        // Compares every line, not only ext and di, so a match must agree with the
                        // copied edges of all the other lines as well.
                        if (specs.domains[comboFreqMode.SelectedIndex].configs[i].lines[j] != newConfig.lines[j]) {
                            matches = false;
                        }
                    }
                    
                    if (matches) {
                        newConfigNum = i;
                        break;
                    }
                }

                theSystem.setSyncConfig(newConfigNum);

                // update the gui if neccessary

                if (CurrentSPISettings.DOBitFirst != res.DOBitFirst) {
                    // The source and destination controls are only touched when the value differs
                    // from the previously saved results.
                    guiInteractiveSourceUSRT.setBitFirst(res.DOBitFirst);
                    guiFileSourceUSRT.setBitFirst(res.DOBitFirst);
                }

                if (CurrentSPISettings.DIBitFirst != res.DIBitFirst) {
                    guiInteractiveDestinationUSRT.setBitFirst(res.DIBitFirst);
                    guiFileDestinationUSRT.setBitFirst(res.DIBitFirst);
                }

                if (CurrentSPISettings.dataBitNum != res.dataBitNum) {
                    // The interactive USRT entry length follows the data bit count, replacing the
                    // 8 set in the constructor.
                    guiInteractiveSourceUSRT.MaxLength = res.dataBitNum;
                }

                // Bit count, parity or frame-check changes only restart the interactive reader; a
                // file receive in progress keeps its settings.
                if (InInteraction == Interaction.Interactive) {
                    if (CurrentSPISettings.dataBitNum != res.dataBitNum
                        || CurrentSPISettings.dataParity != res.dataParity
                        || CurrentSPISettings.FrameCheck != res.FrameCheck) {
                        ReadNew = true;
                    }
                }
            }

            // Stored even outside USRT mode. It must be stored before the restart below, because
            // startInteractiveUSRTRead reads its bit count, frame check and parity from
            // CurrentSPISettings.
            CurrentSPISettings = res;

            if (ReadNew)
                startInteractiveUSRTRead();
        }

        /// <summary>
        /// MOSI-MISO counterpart of SPISettingsSaveResults: it picks the sync configuration by the
        /// chosen edges and passes changed bit orders to the controls, but it has no frame format
        /// and never restarts the reader.
        /// </summary>
        private void DODISettingsSaveResults(DODISettingsResults res) {
            if (CommMode == Mode.DODI) {
                // update the channel configuration
                int curConfig = theSystem.getSyncConfig();
                CableInterface.Serial.SyncConfig sconfig = specs.domains[comboFreqMode.SelectedIndex].configs[curConfig];
                CableInterface.Serial.SyncConfig newConfig = new CableInterface.Serial.SyncConfig();
                newConfig.lines = new CableInterface.Serial.edge[sconfig.lines.Length];

                for (int i = 0; i < sconfig.lines.Length; i++) {
                    newConfig.lines[i] = sconfig.lines[i];
                }
                // The output and input lines get separate edges.
                newConfig.lines[(int)CableInterface.Serial.line.ext] = res.DOedge;
                newConfig.lines[(int)CableInterface.Serial.line.di] = res.DIedge;


                // Same search as in SPISettingsSaveResults: the first configuration equal on every
                // line wins, and it falls back to 0 when none matches.
                int newConfigNum = 0;
                for (int i = 0; i < specs.domains[comboFreqMode.SelectedIndex].configs.Length; i++) {
                    bool matches = true;
                    for (int j = 0; j < specs.domains[comboFreqMode.SelectedIndex].configs[i].lines.Length; j++) {
                        if (specs.domains[comboFreqMode.SelectedIndex].configs[i].lines[j] != newConfig.lines[j]) {
                            matches = false;
                        }
                    }

                    if (matches) {
                        newConfigNum = i;
                        break;
                    }
                }

                theSystem.setSyncConfig(newConfigNum);

                // update the gui if neccessary

                if (CurrentDODISettings.DOBitFirst != res.DOBitFirst) {
                    guiInteractiveSourceDODI.setBitFirst(res.DOBitFirst);
                    guiFileSourceDODI.setBitFirst(res.DOBitFirst);
                }

                if (CurrentDODISettings.DIBitFirst != res.DIBitFirst) {
                    guiInteractiveDestinationDODI.setBitFirst(res.DIBitFirst);
                    guiFileDestinationDODI.setBitFirst(res.DIBitFirst);
                }
            }


            // Stored in every mode so tabMode_SelectedIndexChanged can re-apply it when MOSI-MISO
            // is selected again.
            CurrentDODISettings = res;
        }

        /// <summary>
        /// Brings the form and the serial system to a starting state; the constructor calls it
        /// after all fields exist.
        /// </summary>
        private void reset() {

            // With one domain or fewer there is nothing to choose, so the mode combo and its label
            // are hidden; the list is still filled so SelectedIndex 0 works.
            specs = theSystem.getSpecifications();
            if (specs.domains.Length <= 1) {
                comboFreqMode.Visible = false;
                label6.Visible = false;
            }
            foreach (CableInterface.Serial.FreqDomain dom in specs.domains) {
                comboFreqMode.Items.Add(dom);
            }
            // Needs at least one domain; index 0 on an empty list throws
            // ArgumentOutOfRangeException.
            comboFreqMode.SelectedIndex = 0;
            // Replaces the designer's 10000 in the text box only; the frequency reaches the system
            // only when buttonSet_Click calls setFreq.
            textFreq.Text = "10";


            tabMode.SelectedIndex = 0;
            tabDOSource.SelectedIndex = 0;
            tabDIDestination.SelectedIndex = 0;

            // Item 0 is "---", which buttonDoSend_Click maps to no data action.
            comboDOFunction.SelectedIndex = 0;

            // The Start and Stop clock buttons sit on top of each other; sending Stop to the back
            // leaves Start showing.
            buttonClockStop.SendToBack();

            theSystem.reset();

            UpdateControls();

            // Applies the MOSI-MISO sync configuration when CommMode is DODI; in any other mode
            // the call only stores the results.
            DODISettingsSaveResults(CurrentDODISettings);

            startInteractiveDODIRead();
        }

        /// <summary>
        /// Selects the mode and source or destination tabs from the state fields, and moves the
        /// overlay pictures over or under the tab headers. An overlay over a header catches the
        /// clicks, so tabs cannot be switched while a transfer is busy.
        /// </summary>
        private void UpdateControls() {
            if (CommMode == Mode.DODI) {
                linkCommSettings.Text = "MOSI-MISO settings...";
                tabMode.SelectedTab = tabDODI;
                if (OutInteraction == Interaction.Interactive) {
                    tabDOSource.SelectedTab = tabDOInteractive;
                    // The same output overlay pictures serve both modes; which pair is raised
                    // depends only on OutInteraction and OutProcessState.
                    if (OutProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerDODI.BringToFront();
                        pictureTabOutputDisablerInteractive.BringToFront();
                    } else {
                        pictureTabModeDisablerDODI.SendToBack();
                        pictureTabOutputDisablerInteractive.SendToBack();
                    }
                } else {
                    tabDOSource.SelectedTab = tabDOFile;
                    if (OutProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerDODI.BringToFront();
                        pictureTabOutputDisablerFromFile.BringToFront();
                    } else {
                        pictureTabModeDisablerDODI.SendToBack();
                        pictureTabOutputDisablerFromFile.SendToBack();
                    }

                }

                // An interactive input has no busy state, so its overlays are left where they are.
                if (InInteraction == Interaction.Interactive) {
                    tabDIDestination.SelectedTab = tabDIInteractive;
                } else {
                    tabDIDestination.SelectedTab = tabDIFile;
                    if (InProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerDODI.BringToFront();
                        pictureTabInputDisablerToFile.BringToFront();
                    } else {
                        pictureTabModeDisablerDODI.SendToBack();
                        pictureTabInputDisablerToFile.SendToBack();
                    }
                }
            } else {
                linkCommSettings.Text = "USRT settings...";
                tabMode.SelectedTab = tabSPI;
                if (OutInteraction == Interaction.Interactive) {
                    tabTXSource.SelectedTab = tabTXInteractive;
                    if (OutProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerUSRT.BringToFront();
                        pictureTabOutputDisablerInteractive.BringToFront();
                    } else {
                        pictureTabModeDisablerUSRT.SendToBack();
                        pictureTabOutputDisablerInteractive.SendToBack();
                    }
                } else {
                    tabTXSource.SelectedTab = tabTXFile;
                    if (OutProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerUSRT.BringToFront();
                        pictureTabOutputDisablerFromFile.BringToFront();
                    } else {
                        pictureTabModeDisablerUSRT.SendToBack();
                        pictureTabOutputDisablerFromFile.SendToBack();
                    }

                }

                if (InInteraction == Interaction.Interactive) {
                    tabRXDestination.SelectedTab = tabRXInteractive;
                } else {
                    tabRXDestination.SelectedTab = tabRXFile;
                    if (InProcessState == ProcessState.Busy) {
                        pictureTabModeDisablerUSRT.BringToFront();
                        pictureTabInputDisablerToFile.BringToFront();
                    } else {
                        pictureTabModeDisablerUSRT.SendToBack();
                        pictureTabInputDisablerToFile.SendToBack();
                    }
                }

            }
            // Refresh repaints at once instead of waiting for the message loop. The send handlers
            // set Busy and Idle within one event, so without it the busy overlays would never be
            // drawn.
            this.Refresh();
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                theSystem.shutDown();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
        /// <summary>
		/// This method is required for Windows Form Designer support.
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SerialGUI));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabMode = new System.Windows.Forms.TabControl();
            this.tabDODI = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.tabDOSource = new System.Windows.Forms.TabControl();
            this.tabDOInteractive = new System.Windows.Forms.TabPage();
            this.buttonDoCancel = new System.Windows.Forms.Button();
            this.comboDOFunction = new System.Windows.Forms.ComboBox();
            this.numericDoGap = new System.Windows.Forms.NumericUpDown();
            this.groupDataOut = new System.Windows.Forms.GroupBox();
            this.numericDoNum = new System.Windows.Forms.NumericUpDown();
            this.label24 = new System.Windows.Forms.Label();
            this.buttonDOHigh = new System.Windows.Forms.Button();
            this.buttonDOLow = new System.Windows.Forms.Button();
            this.label10 = new System.Windows.Forms.Label();
            this.buttonDoSend = new System.Windows.Forms.Button();
            this.tabDOFile = new System.Windows.Forms.TabPage();
            this.buttonDOFileSend = new System.Windows.Forms.Button();
            this.label22 = new System.Windows.Forms.Label();
            this.tabDIDestination = new System.Windows.Forms.TabControl();
            this.tabDIInteractive = new System.Windows.Forms.TabPage();
            this.groupDataIn = new System.Windows.Forms.GroupBox();
            this.tabDIFile = new System.Windows.Forms.TabPage();
            this.buttonDIFileReceive = new System.Windows.Forms.Button();
            this.buttonDIFileReceiveStop = new System.Windows.Forms.Button();
            this.tabSPI = new System.Windows.Forms.TabPage();
            this.label45 = new System.Windows.Forms.Label();
            this.label46 = new System.Windows.Forms.Label();
            this.tabRXDestination = new System.Windows.Forms.TabControl();
            this.tabRXInteractive = new System.Windows.Forms.TabPage();
            this.groupCharacterIn = new System.Windows.Forms.GroupBox();
            this.tabRXFile = new System.Windows.Forms.TabPage();
            this.linkRXSetToUSRT = new System.Windows.Forms.LinkLabel();
            this.buttonRXFileAction = new System.Windows.Forms.Button();
            this.tabTXSource = new System.Windows.Forms.TabControl();
            this.tabTXInteractive = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.numericTXGap = new System.Windows.Forms.NumericUpDown();
            this.groupCharacterOut = new System.Windows.Forms.GroupBox();
            this.numericTXNum = new System.Windows.Forms.NumericUpDown();
            this.buttonTXSend = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tabTXFile = new System.Windows.Forms.TabPage();
            this.linkTXSetToUSRT = new System.Windows.Forms.LinkLabel();
            this.buttonTXFileSend = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonClockLow = new System.Windows.Forms.Button();
            this.buttonClockHigh = new System.Windows.Forms.Button();
            this.numericClockPulse = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.buttonClockPulse = new System.Windows.Forms.Button();
            this.buttonClockStart = new System.Windows.Forms.Button();
            this.buttonClockStop = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.comboFreqMode = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.textFreq = new System.Windows.Forms.TextBox();
            this.buttonSet = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label49 = new System.Windows.Forms.Label();
            this.buttonRSTLow = new System.Windows.Forms.Button();
            this.buttonRSTHigh = new System.Windows.Forms.Button();
            this.buttonResetPulse = new System.Windows.Forms.Button();
            this.numericResetPulseLength = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this.pictureTabOutputDisablerFromFile = new System.Windows.Forms.PictureBox();
            this.pictureTabOutputDisablerInteractive = new System.Windows.Forms.PictureBox();
            this.pictureTabInputDisablerToFile = new System.Windows.Forms.PictureBox();
            this.pictureTabInputDisablerInteractive = new System.Windows.Forms.PictureBox();
            this.pictureTabModeDisablerUSRT = new System.Windows.Forms.PictureBox();
            this.pictureTabModeDisablerDODI = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.hScrollPos = new System.Windows.Forms.HScrollBar();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.hScrollZoom = new System.Windows.Forms.HScrollBar();
            this.label51 = new System.Windows.Forms.Label();
            this.label52 = new System.Windows.Forms.Label();
            this.checkGraph = new System.Windows.Forms.CheckBox();
            this.checkGrid = new System.Windows.Forms.CheckBox();
            this.label50 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label9 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.linkCommSettings = new System.Windows.Forms.LinkLabel();
            this.guiInteractiveSourceDODI = new GUI.guiInteractiveSource();
            this.guiFileSourceDODI = new GUI.guiFileSource();
            this.guiInteractiveDestinationDODI = new GUI.guiInteractiveDestination();
            this.guiFileDestinationDODI = new GUI.guiFileDestination();
            this.guiInteractiveDestinationUSRT = new GUI.guiInteractiveDestination();
            this.guiFileDestinationUSRT = new GUI.guiFileDestination();
            this.guiInteractiveSourceUSRT = new GUI.guiInteractiveSource();
            this.guiFileSourceUSRT = new GUI.guiFileSource();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabMode.SuspendLayout();
            this.tabDODI.SuspendLayout();
            this.tabDOSource.SuspendLayout();
            this.tabDOInteractive.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDoGap)).BeginInit();
            this.groupDataOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDoNum)).BeginInit();
            this.tabDOFile.SuspendLayout();
            this.tabDIDestination.SuspendLayout();
            this.tabDIInteractive.SuspendLayout();
            this.groupDataIn.SuspendLayout();
            this.tabDIFile.SuspendLayout();
            this.tabSPI.SuspendLayout();
            this.tabRXDestination.SuspendLayout();
            this.tabRXInteractive.SuspendLayout();
            this.groupCharacterIn.SuspendLayout();
            this.tabRXFile.SuspendLayout();
            this.tabTXSource.SuspendLayout();
            this.tabTXInteractive.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTXGap)).BeginInit();
            this.groupCharacterOut.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTXNum)).BeginInit();
            this.tabTXFile.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericClockPulse)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericResetPulseLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabOutputDisablerFromFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabOutputDisablerInteractive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabInputDisablerToFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabInputDisablerInteractive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabModeDisablerUSRT)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabModeDisablerDODI)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.linkCommSettings);
            this.splitContainer1.Panel1.Controls.Add(this.tabMode);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox4);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabOutputDisablerFromFile);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabOutputDisablerInteractive);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabInputDisablerToFile);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabInputDisablerInteractive);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabModeDisablerUSRT);
            this.splitContainer1.Panel1.Controls.Add(this.pictureTabModeDisablerDODI);
            this.splitContainer1.Panel1MinSize = 238;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel2);
            this.splitContainer1.Size = new System.Drawing.Size(689, 391);
            this.splitContainer1.SplitterDistance = 238;
            this.splitContainer1.TabIndex = 0;
            // 
            // tabMode
            // 
            this.tabMode.Controls.Add(this.tabDODI);
            this.tabMode.Controls.Add(this.tabSPI);
            this.tabMode.Location = new System.Drawing.Point(3, 97);
            this.tabMode.Name = "tabMode";
            this.tabMode.SelectedIndex = 0;
            this.tabMode.Size = new System.Drawing.Size(682, 139);
            this.tabMode.TabIndex = 137;
            this.tabMode.SelectedIndexChanged += new System.EventHandler(this.tabMode_SelectedIndexChanged);
            // 
            // tabDODI
            // 
            this.tabDODI.Controls.Add(this.label3);
            this.tabDODI.Controls.Add(this.tabDOSource);
            this.tabDODI.Controls.Add(this.label22);
            this.tabDODI.Controls.Add(this.tabDIDestination);
            this.tabDODI.Location = new System.Drawing.Point(4, 22);
            this.tabDODI.Name = "tabDODI";
            this.tabDODI.Size = new System.Drawing.Size(674, 113);
            this.tabDODI.TabIndex = 0;
            this.tabDODI.Text = "MOSI-MISO";
            this.tabDODI.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(344, 2);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(40, 16);
            this.label3.TabIndex = 94;
            this.label3.Text = "MOSI";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabDOSource
            // 
            this.tabDOSource.Controls.Add(this.tabDOInteractive);
            this.tabDOSource.Controls.Add(this.tabDOFile);
            this.tabDOSource.Location = new System.Drawing.Point(0, 0);
            this.tabDOSource.Name = "tabDOSource";
            this.tabDOSource.SelectedIndex = 0;
            this.tabDOSource.Size = new System.Drawing.Size(384, 112);
            this.tabDOSource.TabIndex = 0;
            this.tabDOSource.SelectedIndexChanged += new System.EventHandler(this.tabDOSource_SelectedIndexChanged);
            // 
            // tabDOInteractive
            // 
            this.tabDOInteractive.Controls.Add(this.buttonDoCancel);
            this.tabDOInteractive.Controls.Add(this.comboDOFunction);
            this.tabDOInteractive.Controls.Add(this.numericDoGap);
            this.tabDOInteractive.Controls.Add(this.groupDataOut);
            this.tabDOInteractive.Controls.Add(this.numericDoNum);
            this.tabDOInteractive.Controls.Add(this.label24);
            this.tabDOInteractive.Controls.Add(this.buttonDOHigh);
            this.tabDOInteractive.Controls.Add(this.buttonDOLow);
            this.tabDOInteractive.Controls.Add(this.label10);
            this.tabDOInteractive.Controls.Add(this.buttonDoSend);
            this.tabDOInteractive.Location = new System.Drawing.Point(4, 22);
            this.tabDOInteractive.Name = "tabDOInteractive";
            this.tabDOInteractive.Size = new System.Drawing.Size(376, 86);
            this.tabDOInteractive.TabIndex = 0;
            this.tabDOInteractive.Text = "Interactive";
            // 
            // buttonDoCancel
            // 
            this.buttonDoCancel.BackColor = System.Drawing.SystemColors.Control;
            this.buttonDoCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDoCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDoCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDoCancel.Location = new System.Drawing.Point(272, 8);
            this.buttonDoCancel.Name = "buttonDoCancel";
            this.buttonDoCancel.Size = new System.Drawing.Size(48, 23);
            this.buttonDoCancel.TabIndex = 83;
            this.buttonDoCancel.Text = "Cancel";
            this.buttonDoCancel.UseVisualStyleBackColor = false;
            this.buttonDoCancel.Click += new System.EventHandler(this.buttonDoCancel_Click);
            // 
            // comboDOFunction
            // 
            this.comboDOFunction.Items.AddRange(new object[] {
            "---",
            "inc",
            "dec",
            "shr",
            "shl",
            "ror",
            "rol",
            "rnd"});
            this.comboDOFunction.Location = new System.Drawing.Point(272, 56);
            this.comboDOFunction.Name = "comboDOFunction";
            this.comboDOFunction.Size = new System.Drawing.Size(48, 21);
            this.comboDOFunction.TabIndex = 47;
            // 
            // numericDoGap
            // 
            this.numericDoGap.Location = new System.Drawing.Point(288, 33);
            this.numericDoGap.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericDoGap.Name = "numericDoGap";
            this.numericDoGap.Size = new System.Drawing.Size(32, 20);
            this.numericDoGap.TabIndex = 44;
            // 
            // groupDataOut
            // 
            this.groupDataOut.Controls.Add(this.guiInteractiveSourceDODI);
            this.groupDataOut.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupDataOut.Location = new System.Drawing.Point(0, 4);
            this.groupDataOut.Name = "groupDataOut";
            this.groupDataOut.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupDataOut.Size = new System.Drawing.Size(144, 72);
            this.groupDataOut.TabIndex = 40;
            this.groupDataOut.TabStop = false;
            this.groupDataOut.Text = "Data Out";
            // 
            // numericDoNum
            // 
            this.numericDoNum.Location = new System.Drawing.Point(152, 33);
            this.numericDoNum.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericDoNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericDoNum.Name = "numericDoNum";
            this.numericDoNum.Size = new System.Drawing.Size(32, 20);
            this.numericDoNum.TabIndex = 41;
            this.numericDoNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label24.Location = new System.Drawing.Point(149, 59);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(124, 13);
            this.label24.TabIndex = 45;
            this.label24.Text = "clock cycles, with auto...";
            this.label24.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonDOHigh
            // 
            this.buttonDOHigh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDOHigh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDOHigh.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDOHigh.Location = new System.Drawing.Point(326, 8);
            this.buttonDOHigh.Name = "buttonDOHigh";
            this.buttonDOHigh.Size = new System.Drawing.Size(48, 24);
            this.buttonDOHigh.TabIndex = 81;
            this.buttonDOHigh.Text = "High";
            this.buttonDOHigh.Click += new System.EventHandler(this.buttonDOHigh_Click);
            // 
            // buttonDOLow
            // 
            this.buttonDOLow.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDOLow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDOLow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDOLow.Location = new System.Drawing.Point(326, 53);
            this.buttonDOLow.Name = "buttonDOLow";
            this.buttonDOLow.Size = new System.Drawing.Size(48, 24);
            this.buttonDOLow.TabIndex = 82;
            this.buttonDOLow.Text = "Low";
            this.buttonDOLow.Click += new System.EventHandler(this.buttonDOLow_Click);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label10.Location = new System.Drawing.Point(181, 35);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(104, 13);
            this.label10.TabIndex = 42;
            this.label10.Text = "time(s), with a gap of";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonDoSend
            // 
            this.buttonDoSend.BackColor = System.Drawing.SystemColors.Control;
            this.buttonDoSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDoSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDoSend.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDoSend.Location = new System.Drawing.Point(150, 8);
            this.buttonDoSend.Name = "buttonDoSend";
            this.buttonDoSend.Size = new System.Drawing.Size(120, 23);
            this.buttonDoSend.TabIndex = 43;
            this.buttonDoSend.Text = "Send";
            this.buttonDoSend.UseVisualStyleBackColor = false;
            this.buttonDoSend.Click += new System.EventHandler(this.buttonDoSend_Click);
            // 
            // tabDOFile
            // 
            this.tabDOFile.Controls.Add(this.buttonDOFileSend);
            this.tabDOFile.Controls.Add(this.guiFileSourceDODI);
            this.tabDOFile.Location = new System.Drawing.Point(4, 22);
            this.tabDOFile.Name = "tabDOFile";
            this.tabDOFile.Size = new System.Drawing.Size(376, 86);
            this.tabDOFile.TabIndex = 1;
            this.tabDOFile.Text = "From File";
            // 
            // buttonDOFileSend
            // 
            this.buttonDOFileSend.BackColor = System.Drawing.SystemColors.Control;
            this.buttonDOFileSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDOFileSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDOFileSend.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDOFileSend.Location = new System.Drawing.Point(253, 59);
            this.buttonDOFileSend.Name = "buttonDOFileSend";
            this.buttonDOFileSend.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonDOFileSend.Size = new System.Drawing.Size(120, 23);
            this.buttonDOFileSend.TabIndex = 87;
            this.buttonDOFileSend.Text = "Send file";
            this.buttonDOFileSend.UseVisualStyleBackColor = false;
            this.buttonDOFileSend.Click += new System.EventHandler(this.buttonDOFileSend_Click);
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(632, 1);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(40, 16);
            this.label22.TabIndex = 93;
            this.label22.Text = "MISO";
            this.label22.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabDIDestination
            // 
            this.tabDIDestination.Controls.Add(this.tabDIInteractive);
            this.tabDIDestination.Controls.Add(this.tabDIFile);
            this.tabDIDestination.Location = new System.Drawing.Point(386, 0);
            this.tabDIDestination.Name = "tabDIDestination";
            this.tabDIDestination.SelectedIndex = 0;
            this.tabDIDestination.Size = new System.Drawing.Size(286, 112);
            this.tabDIDestination.TabIndex = 1;
            this.tabDIDestination.SelectedIndexChanged += new System.EventHandler(this.tabDIDestination_SelectedIndexChanged);
            // 
            // tabDIInteractive
            // 
            this.tabDIInteractive.Controls.Add(this.groupDataIn);
            this.tabDIInteractive.Location = new System.Drawing.Point(4, 22);
            this.tabDIInteractive.Name = "tabDIInteractive";
            this.tabDIInteractive.Size = new System.Drawing.Size(278, 86);
            this.tabDIInteractive.TabIndex = 0;
            this.tabDIInteractive.Text = "Interactive";
            // 
            // groupDataIn
            // 
            this.groupDataIn.Controls.Add(this.guiInteractiveDestinationDODI);
            this.groupDataIn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupDataIn.Location = new System.Drawing.Point(0, 4);
            this.groupDataIn.Name = "groupDataIn";
            this.groupDataIn.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupDataIn.Size = new System.Drawing.Size(144, 72);
            this.groupDataIn.TabIndex = 49;
            this.groupDataIn.TabStop = false;
            this.groupDataIn.Text = "Data In";
            // 
            // tabDIFile
            // 
            this.tabDIFile.Controls.Add(this.buttonDIFileReceive);
            this.tabDIFile.Controls.Add(this.buttonDIFileReceiveStop);
            this.tabDIFile.Controls.Add(this.guiFileDestinationDODI);
            this.tabDIFile.Location = new System.Drawing.Point(4, 22);
            this.tabDIFile.Name = "tabDIFile";
            this.tabDIFile.Size = new System.Drawing.Size(278, 86);
            this.tabDIFile.TabIndex = 1;
            this.tabDIFile.Text = "To File";
            this.tabDIFile.Visible = false;
            // 
            // buttonDIFileReceive
            // 
            this.buttonDIFileReceive.BackColor = System.Drawing.SystemColors.Control;
            this.buttonDIFileReceive.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDIFileReceive.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDIFileReceive.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDIFileReceive.Location = new System.Drawing.Point(155, 59);
            this.buttonDIFileReceive.Name = "buttonDIFileReceive";
            this.buttonDIFileReceive.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonDIFileReceive.Size = new System.Drawing.Size(120, 23);
            this.buttonDIFileReceive.TabIndex = 96;
            this.buttonDIFileReceive.Text = "Receive file";
            this.buttonDIFileReceive.UseVisualStyleBackColor = false;
            this.buttonDIFileReceive.Click += new System.EventHandler(this.buttonDIFileReceive_Click);
            // 
            // buttonDIFileReceiveStop
            // 
            this.buttonDIFileReceiveStop.BackColor = System.Drawing.SystemColors.Control;
            this.buttonDIFileReceiveStop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonDIFileReceiveStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonDIFileReceiveStop.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonDIFileReceiveStop.Location = new System.Drawing.Point(296, 48);
            this.buttonDIFileReceiveStop.Name = "buttonDIFileReceiveStop";
            this.buttonDIFileReceiveStop.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonDIFileReceiveStop.Size = new System.Drawing.Size(120, 23);
            this.buttonDIFileReceiveStop.TabIndex = 97;
            this.buttonDIFileReceiveStop.Text = "Stop receiving file";
            this.buttonDIFileReceiveStop.UseVisualStyleBackColor = false;
            // 
            // tabSPI
            // 
            this.tabSPI.Controls.Add(this.label45);
            this.tabSPI.Controls.Add(this.label46);
            this.tabSPI.Controls.Add(this.tabRXDestination);
            this.tabSPI.Controls.Add(this.tabTXSource);
            this.tabSPI.Location = new System.Drawing.Point(4, 22);
            this.tabSPI.Name = "tabSPI";
            this.tabSPI.Size = new System.Drawing.Size(674, 113);
            this.tabSPI.TabIndex = 1;
            this.tabSPI.Text = "USRT";
            this.tabSPI.UseVisualStyleBackColor = true;
            this.tabSPI.Visible = false;
            // 
            // label45
            // 
            this.label45.Location = new System.Drawing.Point(344, 2);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(40, 16);
            this.label45.TabIndex = 94;
            this.label45.Text = "MOSI";
            this.label45.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label46
            // 
            this.label46.Location = new System.Drawing.Point(632, 1);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(40, 16);
            this.label46.TabIndex = 95;
            this.label46.Text = "MISO";
            this.label46.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabRXDestination
            // 
            this.tabRXDestination.Controls.Add(this.tabRXInteractive);
            this.tabRXDestination.Controls.Add(this.tabRXFile);
            this.tabRXDestination.Location = new System.Drawing.Point(386, 0);
            this.tabRXDestination.Name = "tabRXDestination";
            this.tabRXDestination.SelectedIndex = 0;
            this.tabRXDestination.Size = new System.Drawing.Size(286, 112);
            this.tabRXDestination.TabIndex = 3;
            this.tabRXDestination.SelectedIndexChanged += new System.EventHandler(this.tabRXDestination_SelectedIndexChanged);
            // 
            // tabRXInteractive
            // 
            this.tabRXInteractive.Controls.Add(this.groupCharacterIn);
            this.tabRXInteractive.Location = new System.Drawing.Point(4, 22);
            this.tabRXInteractive.Name = "tabRXInteractive";
            this.tabRXInteractive.Size = new System.Drawing.Size(278, 86);
            this.tabRXInteractive.TabIndex = 0;
            this.tabRXInteractive.Text = "Interactive";
            // 
            // groupCharacterIn
            // 
            this.groupCharacterIn.Controls.Add(this.guiInteractiveDestinationUSRT);
            this.groupCharacterIn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupCharacterIn.Location = new System.Drawing.Point(0, 4);
            this.groupCharacterIn.Name = "groupCharacterIn";
            this.groupCharacterIn.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupCharacterIn.Size = new System.Drawing.Size(144, 72);
            this.groupCharacterIn.TabIndex = 49;
            this.groupCharacterIn.TabStop = false;
            this.groupCharacterIn.Text = "Character In";
            // 
            // tabRXFile
            // 
            this.tabRXFile.Controls.Add(this.linkRXSetToUSRT);
            this.tabRXFile.Controls.Add(this.buttonRXFileAction);
            this.tabRXFile.Controls.Add(this.guiFileDestinationUSRT);
            this.tabRXFile.Location = new System.Drawing.Point(4, 22);
            this.tabRXFile.Name = "tabRXFile";
            this.tabRXFile.Size = new System.Drawing.Size(278, 86);
            this.tabRXFile.TabIndex = 1;
            this.tabRXFile.Text = "To File";
            this.tabRXFile.Visible = false;
            // 
            // linkRXSetToUSRT
            // 
            this.linkRXSetToUSRT.Location = new System.Drawing.Point(8, 59);
            this.linkRXSetToUSRT.Name = "linkRXSetToUSRT";
            this.linkRXSetToUSRT.Size = new System.Drawing.Size(136, 16);
            this.linkRXSetToUSRT.TabIndex = 100;
            this.linkRXSetToUSRT.TabStop = true;
            this.linkRXSetToUSRT.Text = "Set to USRT data bit num";
            this.linkRXSetToUSRT.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkRXSetToUSRT_LinkClicked);
            // 
            // buttonRXFileAction
            // 
            this.buttonRXFileAction.BackColor = System.Drawing.SystemColors.Control;
            this.buttonRXFileAction.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRXFileAction.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonRXFileAction.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonRXFileAction.Location = new System.Drawing.Point(155, 59);
            this.buttonRXFileAction.Name = "buttonRXFileAction";
            this.buttonRXFileAction.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonRXFileAction.Size = new System.Drawing.Size(120, 23);
            this.buttonRXFileAction.TabIndex = 96;
            this.buttonRXFileAction.Text = "Receive file";
            this.buttonRXFileAction.UseVisualStyleBackColor = false;
            this.buttonRXFileAction.Click += new System.EventHandler(this.buttonRXFileAction_Click);
            // 
            // tabTXSource
            // 
            this.tabTXSource.Controls.Add(this.tabTXInteractive);
            this.tabTXSource.Controls.Add(this.tabTXFile);
            this.tabTXSource.Location = new System.Drawing.Point(0, 0);
            this.tabTXSource.Name = "tabTXSource";
            this.tabTXSource.SelectedIndex = 0;
            this.tabTXSource.Size = new System.Drawing.Size(384, 112);
            this.tabTXSource.TabIndex = 2;
            this.tabTXSource.SelectedIndexChanged += new System.EventHandler(this.tabTXSource_SelectedIndexChanged);
            // 
            // tabTXInteractive
            // 
            this.tabTXInteractive.Controls.Add(this.button1);
            this.tabTXInteractive.Controls.Add(this.label5);
            this.tabTXInteractive.Controls.Add(this.numericTXGap);
            this.tabTXInteractive.Controls.Add(this.groupCharacterOut);
            this.tabTXInteractive.Controls.Add(this.numericTXNum);
            this.tabTXInteractive.Controls.Add(this.buttonTXSend);
            this.tabTXInteractive.Controls.Add(this.label1);
            this.tabTXInteractive.Location = new System.Drawing.Point(4, 22);
            this.tabTXInteractive.Name = "tabTXInteractive";
            this.tabTXInteractive.Size = new System.Drawing.Size(376, 86);
            this.tabTXInteractive.TabIndex = 0;
            this.tabTXInteractive.Text = "Interactive";
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.SystemColors.Control;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button1.Location = new System.Drawing.Point(272, 8);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(48, 23);
            this.button1.TabIndex = 84;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.buttonTxCancel_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label5.Location = new System.Drawing.Point(149, 59);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(66, 13);
            this.label5.TabIndex = 47;
            this.label5.Text = "clock cycles";
            this.label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // numericTXGap
            // 
            this.numericTXGap.Location = new System.Drawing.Point(288, 33);
            this.numericTXGap.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericTXGap.Name = "numericTXGap";
            this.numericTXGap.Size = new System.Drawing.Size(32, 20);
            this.numericTXGap.TabIndex = 44;
            // 
            // groupCharacterOut
            // 
            this.groupCharacterOut.Controls.Add(this.guiInteractiveSourceUSRT);
            this.groupCharacterOut.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupCharacterOut.Location = new System.Drawing.Point(0, 4);
            this.groupCharacterOut.Name = "groupCharacterOut";
            this.groupCharacterOut.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.groupCharacterOut.Size = new System.Drawing.Size(144, 72);
            this.groupCharacterOut.TabIndex = 40;
            this.groupCharacterOut.TabStop = false;
            this.groupCharacterOut.Text = "Character Out";
            // 
            // numericTXNum
            // 
            this.numericTXNum.Location = new System.Drawing.Point(152, 33);
            this.numericTXNum.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericTXNum.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericTXNum.Name = "numericTXNum";
            this.numericTXNum.Size = new System.Drawing.Size(32, 20);
            this.numericTXNum.TabIndex = 41;
            this.numericTXNum.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // buttonTXSend
            // 
            this.buttonTXSend.BackColor = System.Drawing.SystemColors.Control;
            this.buttonTXSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonTXSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonTXSend.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonTXSend.Location = new System.Drawing.Point(150, 8);
            this.buttonTXSend.Name = "buttonTXSend";
            this.buttonTXSend.Size = new System.Drawing.Size(120, 23);
            this.buttonTXSend.TabIndex = 43;
            this.buttonTXSend.Text = "Send";
            this.buttonTXSend.UseVisualStyleBackColor = false;
            this.buttonTXSend.Click += new System.EventHandler(this.buttonTXSend_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(181, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 13);
            this.label1.TabIndex = 46;
            this.label1.Text = "time(s), with a gap of";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tabTXFile
            // 
            this.tabTXFile.Controls.Add(this.linkTXSetToUSRT);
            this.tabTXFile.Controls.Add(this.buttonTXFileSend);
            this.tabTXFile.Controls.Add(this.guiFileSourceUSRT);
            this.tabTXFile.Location = new System.Drawing.Point(4, 22);
            this.tabTXFile.Name = "tabTXFile";
            this.tabTXFile.Size = new System.Drawing.Size(376, 86);
            this.tabTXFile.TabIndex = 1;
            this.tabTXFile.Text = "From File";
            this.tabTXFile.Visible = false;
            // 
            // linkTXSetToUSRT
            // 
            this.linkTXSetToUSRT.Location = new System.Drawing.Point(104, 59);
            this.linkTXSetToUSRT.Name = "linkTXSetToUSRT";
            this.linkTXSetToUSRT.Size = new System.Drawing.Size(136, 16);
            this.linkTXSetToUSRT.TabIndex = 90;
            this.linkTXSetToUSRT.TabStop = true;
            this.linkTXSetToUSRT.Text = "Set to USRT data bit num";
            this.linkTXSetToUSRT.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkTXSetToUSRT_LinkClicked);
            // 
            // buttonTXFileSend
            // 
            this.buttonTXFileSend.BackColor = System.Drawing.SystemColors.Control;
            this.buttonTXFileSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonTXFileSend.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonTXFileSend.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonTXFileSend.Location = new System.Drawing.Point(253, 59);
            this.buttonTXFileSend.Name = "buttonTXFileSend";
            this.buttonTXFileSend.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonTXFileSend.Size = new System.Drawing.Size(120, 23);
            this.buttonTXFileSend.TabIndex = 87;
            this.buttonTXFileSend.Text = "Send file";
            this.buttonTXFileSend.UseVisualStyleBackColor = false;
            this.buttonTXFileSend.Click += new System.EventHandler(this.buttonTXFileSend_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonClockLow);
            this.groupBox1.Controls.Add(this.buttonClockHigh);
            this.groupBox1.Controls.Add(this.numericClockPulse);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.buttonClockPulse);
            this.groupBox1.Controls.Add(this.buttonClockStart);
            this.groupBox1.Controls.Add(this.buttonClockStop);
            this.groupBox1.Location = new System.Drawing.Point(226, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(225, 88);
            this.groupBox1.TabIndex = 135;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "CLK";
            // 
            // buttonClockLow
            // 
            this.buttonClockLow.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClockLow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonClockLow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClockLow.Location = new System.Drawing.Point(170, 56);
            this.buttonClockLow.Name = "buttonClockLow";
            this.buttonClockLow.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonClockLow.Size = new System.Drawing.Size(48, 24);
            this.buttonClockLow.TabIndex = 80;
            this.buttonClockLow.Text = "Low";
            this.buttonClockLow.Click += new System.EventHandler(this.buttonClockLow_Click);
            // 
            // buttonClockHigh
            // 
            this.buttonClockHigh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClockHigh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonClockHigh.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClockHigh.Location = new System.Drawing.Point(170, 16);
            this.buttonClockHigh.Name = "buttonClockHigh";
            this.buttonClockHigh.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonClockHigh.Size = new System.Drawing.Size(48, 24);
            this.buttonClockHigh.TabIndex = 79;
            this.buttonClockHigh.Text = "High";
            this.buttonClockHigh.Click += new System.EventHandler(this.buttonClockHigh_Click);
            // 
            // numericClockPulse
            // 
            this.numericClockPulse.Location = new System.Drawing.Point(42, 16);
            this.numericClockPulse.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericClockPulse.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericClockPulse.Name = "numericClockPulse";
            this.numericClockPulse.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.numericClockPulse.Size = new System.Drawing.Size(32, 20);
            this.numericClockPulse.TabIndex = 74;
            this.numericClockPulse.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label7.Location = new System.Drawing.Point(10, 16);
            this.label7.Name = "label7";
            this.label7.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label7.Size = new System.Drawing.Size(32, 16);
            this.label7.TabIndex = 75;
            this.label7.Text = "Send";
            this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonClockPulse
            // 
            this.buttonClockPulse.BackColor = System.Drawing.SystemColors.Control;
            this.buttonClockPulse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClockPulse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonClockPulse.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClockPulse.Location = new System.Drawing.Point(83, 16);
            this.buttonClockPulse.Name = "buttonClockPulse";
            this.buttonClockPulse.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonClockPulse.Size = new System.Drawing.Size(72, 24);
            this.buttonClockPulse.TabIndex = 76;
            this.buttonClockPulse.Text = "Pulse(s)";
            this.buttonClockPulse.UseVisualStyleBackColor = false;
            this.buttonClockPulse.Click += new System.EventHandler(this.buttonClockPulse_Click);
            // 
            // buttonClockStart
            // 
            this.buttonClockStart.BackColor = System.Drawing.SystemColors.Control;
            this.buttonClockStart.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClockStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonClockStart.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClockStart.Location = new System.Drawing.Point(10, 56);
            this.buttonClockStart.Name = "buttonClockStart";
            this.buttonClockStart.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonClockStart.Size = new System.Drawing.Size(144, 24);
            this.buttonClockStart.TabIndex = 77;
            this.buttonClockStart.Text = "Start clock";
            this.buttonClockStart.UseVisualStyleBackColor = false;
            this.buttonClockStart.Click += new System.EventHandler(this.buttonClockStart_Click);
            // 
            // buttonClockStop
            // 
            this.buttonClockStop.BackColor = System.Drawing.SystemColors.Control;
            this.buttonClockStop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClockStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonClockStop.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonClockStop.Location = new System.Drawing.Point(10, 56);
            this.buttonClockStop.Name = "buttonClockStop";
            this.buttonClockStop.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonClockStop.Size = new System.Drawing.Size(144, 24);
            this.buttonClockStop.TabIndex = 81;
            this.buttonClockStop.Text = "Stop clock";
            this.buttonClockStop.UseVisualStyleBackColor = false;
            this.buttonClockStop.Click += new System.EventHandler(this.buttonClockStop_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.comboFreqMode);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.textFreq);
            this.groupBox2.Controls.Add(this.buttonSet);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Location = new System.Drawing.Point(3, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(213, 87);
            this.groupBox2.TabIndex = 138;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Frequency settings:";
            // 
            // comboFreqMode
            // 
            this.comboFreqMode.FormattingEnabled = true;
            this.comboFreqMode.Location = new System.Drawing.Point(59, 60);
            this.comboFreqMode.Name = "comboFreqMode";
            this.comboFreqMode.Size = new System.Drawing.Size(148, 21);
            this.comboFreqMode.TabIndex = 84;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(16, 62);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(37, 13);
            this.label6.TabIndex = 83;
            this.label6.Text = "Mode:";
            // 
            // textFreq
            // 
            this.textFreq.Location = new System.Drawing.Point(16, 33);
            this.textFreq.Name = "textFreq";
            this.textFreq.Size = new System.Drawing.Size(67, 20);
            this.textFreq.TabIndex = 81;
            this.textFreq.Text = "10000";
            // 
            // buttonSet
            // 
            this.buttonSet.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonSet.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonSet.Location = new System.Drawing.Point(120, 30);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(87, 24);
            this.buttonSet.TabIndex = 82;
            this.buttonSet.Text = "Set";
            this.buttonSet.Click += new System.EventHandler(this.buttonSet_Click);
            // 
            // label4
            // 
            this.label4.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label4.Location = new System.Drawing.Point(89, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(24, 16);
            this.label4.TabIndex = 71;
            this.label4.Text = "Hz";
            this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(16, 19);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(31, 13);
            this.label8.TabIndex = 85;
            this.label8.Text = "Freq:";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.label49);
            this.groupBox4.Controls.Add(this.buttonRSTLow);
            this.groupBox4.Controls.Add(this.buttonRSTHigh);
            this.groupBox4.Controls.Add(this.buttonResetPulse);
            this.groupBox4.Controls.Add(this.numericResetPulseLength);
            this.groupBox4.Controls.Add(this.label16);
            this.groupBox4.Location = new System.Drawing.Point(461, 4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(224, 88);
            this.groupBox4.TabIndex = 136;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Sync RST";
            // 
            // label49
            // 
            this.label49.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label49.Location = new System.Drawing.Point(17, 45);
            this.label49.Name = "label49";
            this.label49.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label49.Size = new System.Drawing.Size(12, 12);
            this.label49.TabIndex = 85;
            this.label49.Text = "a";
            this.label49.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonRSTLow
            // 
            this.buttonRSTLow.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRSTLow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonRSTLow.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonRSTLow.Location = new System.Drawing.Point(169, 53);
            this.buttonRSTLow.Name = "buttonRSTLow";
            this.buttonRSTLow.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonRSTLow.Size = new System.Drawing.Size(48, 24);
            this.buttonRSTLow.TabIndex = 84;
            this.buttonRSTLow.Text = "Low";
            this.buttonRSTLow.Click += new System.EventHandler(this.buttonRSTLow_Click);
            // 
            // buttonRSTHigh
            // 
            this.buttonRSTHigh.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRSTHigh.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonRSTHigh.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonRSTHigh.Location = new System.Drawing.Point(169, 13);
            this.buttonRSTHigh.Name = "buttonRSTHigh";
            this.buttonRSTHigh.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonRSTHigh.Size = new System.Drawing.Size(48, 24);
            this.buttonRSTHigh.TabIndex = 83;
            this.buttonRSTHigh.Text = "High";
            this.buttonRSTHigh.Click += new System.EventHandler(this.buttonRSTHigh_Click);
            // 
            // buttonResetPulse
            // 
            this.buttonResetPulse.BackColor = System.Drawing.SystemColors.Control;
            this.buttonResetPulse.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonResetPulse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonResetPulse.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonResetPulse.Location = new System.Drawing.Point(9, 13);
            this.buttonResetPulse.Name = "buttonResetPulse";
            this.buttonResetPulse.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.buttonResetPulse.Size = new System.Drawing.Size(144, 23);
            this.buttonResetPulse.TabIndex = 44;
            this.buttonResetPulse.Text = "Send";
            this.buttonResetPulse.UseVisualStyleBackColor = false;
            this.buttonResetPulse.Click += new System.EventHandler(this.buttonResetPulse_Click);
            // 
            // numericResetPulseLength
            // 
            this.numericResetPulseLength.Location = new System.Drawing.Point(33, 45);
            this.numericResetPulseLength.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.numericResetPulseLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericResetPulseLength.Name = "numericResetPulseLength";
            this.numericResetPulseLength.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.numericResetPulseLength.Size = new System.Drawing.Size(32, 20);
            this.numericResetPulseLength.TabIndex = 22;
            this.numericResetPulseLength.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // label16
            // 
            this.label16.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label16.Location = new System.Drawing.Point(73, 45);
            this.label16.Name = "label16";
            this.label16.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label16.Size = new System.Drawing.Size(72, 32);
            this.label16.TabIndex = 23;
            this.label16.Text = "clock cycle(s) long pulse";
            this.label16.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // pictureTabOutputDisablerFromFile
            // 
            this.pictureTabOutputDisablerFromFile.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabOutputDisablerFromFile.Image")));
            this.pictureTabOutputDisablerFromFile.Location = new System.Drawing.Point(8, 119);
            this.pictureTabOutputDisablerFromFile.Name = "pictureTabOutputDisablerFromFile";
            this.pictureTabOutputDisablerFromFile.Size = new System.Drawing.Size(120, 20);
            this.pictureTabOutputDisablerFromFile.TabIndex = 144;
            this.pictureTabOutputDisablerFromFile.TabStop = false;
            // 
            // pictureTabOutputDisablerInteractive
            // 
            this.pictureTabOutputDisablerInteractive.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabOutputDisablerInteractive.Image")));
            this.pictureTabOutputDisablerInteractive.Location = new System.Drawing.Point(7, 119);
            this.pictureTabOutputDisablerInteractive.Name = "pictureTabOutputDisablerInteractive";
            this.pictureTabOutputDisablerInteractive.Size = new System.Drawing.Size(120, 20);
            this.pictureTabOutputDisablerInteractive.TabIndex = 143;
            this.pictureTabOutputDisablerInteractive.TabStop = false;
            // 
            // pictureTabInputDisablerToFile
            // 
            this.pictureTabInputDisablerToFile.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabInputDisablerToFile.Image")));
            this.pictureTabInputDisablerToFile.Location = new System.Drawing.Point(393, 118);
            this.pictureTabInputDisablerToFile.Name = "pictureTabInputDisablerToFile";
            this.pictureTabInputDisablerToFile.Size = new System.Drawing.Size(120, 20);
            this.pictureTabInputDisablerToFile.TabIndex = 142;
            this.pictureTabInputDisablerToFile.TabStop = false;
            // 
            // pictureTabInputDisablerInteractive
            // 
            this.pictureTabInputDisablerInteractive.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabInputDisablerInteractive.Image")));
            this.pictureTabInputDisablerInteractive.Location = new System.Drawing.Point(393, 118);
            this.pictureTabInputDisablerInteractive.Name = "pictureTabInputDisablerInteractive";
            this.pictureTabInputDisablerInteractive.Size = new System.Drawing.Size(120, 24);
            this.pictureTabInputDisablerInteractive.TabIndex = 141;
            this.pictureTabInputDisablerInteractive.TabStop = false;
            // 
            // pictureTabModeDisablerUSRT
            // 
            this.pictureTabModeDisablerUSRT.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabModeDisablerUSRT.Image")));
            this.pictureTabModeDisablerUSRT.Location = new System.Drawing.Point(3, 97);
            this.pictureTabModeDisablerUSRT.Name = "pictureTabModeDisablerUSRT";
            this.pictureTabModeDisablerUSRT.Size = new System.Drawing.Size(113, 22);
            this.pictureTabModeDisablerUSRT.TabIndex = 140;
            this.pictureTabModeDisablerUSRT.TabStop = false;
            // 
            // pictureTabModeDisablerDODI
            // 
            this.pictureTabModeDisablerDODI.Image = ((System.Drawing.Image)(resources.GetObject("pictureTabModeDisablerDODI.Image")));
            this.pictureTabModeDisablerDODI.Location = new System.Drawing.Point(3, 97);
            this.pictureTabModeDisablerDODI.Name = "pictureTabModeDisablerDODI";
            this.pictureTabModeDisablerDODI.Size = new System.Drawing.Size(113, 22);
            this.pictureTabModeDisablerDODI.TabIndex = 139;
            this.pictureTabModeDisablerDODI.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 130F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.hScrollPos, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.groupBox3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(689, 149);
            this.tableLayoutPanel2.TabIndex = 151;
            // 
            // hScrollPos
            // 
            this.hScrollPos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.hScrollPos.Location = new System.Drawing.Point(130, 129);
            this.hScrollPos.Maximum = 99;
            this.hScrollPos.Name = "hScrollPos";
            this.hScrollPos.Size = new System.Drawing.Size(559, 20);
            this.hScrollPos.TabIndex = 141;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.hScrollZoom);
            this.groupBox3.Controls.Add(this.label51);
            this.groupBox3.Controls.Add(this.label52);
            this.groupBox3.Controls.Add(this.checkGraph);
            this.groupBox3.Controls.Add(this.checkGrid);
            this.groupBox3.Controls.Add(this.label50);
            this.groupBox3.Controls.Add(this.tableLayoutPanel1);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Location = new System.Drawing.Point(3, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(124, 123);
            this.groupBox3.TabIndex = 149;
            this.groupBox3.TabStop = false;
            // 
            // hScrollZoom
            // 
            this.hScrollZoom.LargeChange = 1;
            this.hScrollZoom.Location = new System.Drawing.Point(16, 88);
            this.hScrollZoom.Minimum = 10;
            this.hScrollZoom.Name = "hScrollZoom";
            this.hScrollZoom.Size = new System.Drawing.Size(56, 16);
            this.hScrollZoom.TabIndex = 142;
            this.hScrollZoom.Value = 50;
            // 
            // label51
            // 
            this.label51.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label51.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label51.Location = new System.Drawing.Point(72, 88);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(16, 16);
            this.label51.TabIndex = 144;
            this.label51.Text = "-";
            // 
            // label52
            // 
            this.label52.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label52.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label52.Location = new System.Drawing.Point(8, 88);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(8, 16);
            this.label52.TabIndex = 143;
            this.label52.Text = "+";
            // 
            // checkGraph
            // 
            this.checkGraph.Checked = true;
            this.checkGraph.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkGraph.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkGraph.Location = new System.Drawing.Point(8, 16);
            this.checkGraph.Name = "checkGraph";
            this.checkGraph.Size = new System.Drawing.Size(64, 16);
            this.checkGraph.TabIndex = 145;
            this.checkGraph.Text = "Enable";
            this.checkGraph.CheckedChanged += new System.EventHandler(this.checkGraph_CheckedChanged);
            // 
            // checkGrid
            // 
            this.checkGrid.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkGrid.Location = new System.Drawing.Point(8, 40);
            this.checkGrid.Name = "checkGrid";
            this.checkGrid.Size = new System.Drawing.Size(64, 16);
            this.checkGrid.TabIndex = 147;
            this.checkGrid.Text = "Grid";
            // 
            // label50
            // 
            this.label50.Location = new System.Drawing.Point(8, 64);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(40, 16);
            this.label50.TabIndex = 146;
            this.label50.Text = "Zoom:";
            this.label50.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.label9, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.label11, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.label12, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(81, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(40, 104);
            this.tableLayoutPanel1.TabIndex = 148;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Dock = System.Windows.Forms.DockStyle.Right;
            this.label9.Location = new System.Drawing.Point(3, 78);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(34, 26);
            this.label9.TabIndex = 3;
            this.label9.Text = "MISO";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Right;
            this.label2.Location = new System.Drawing.Point(3, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(34, 26);
            this.label2.TabIndex = 2;
            this.label2.Text = "MOSI";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Dock = System.Windows.Forms.DockStyle.Right;
            this.label11.Location = new System.Drawing.Point(8, 26);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(29, 26);
            this.label11.TabIndex = 1;
            this.label11.Text = "RST";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Dock = System.Windows.Forms.DockStyle.Right;
            this.label12.Location = new System.Drawing.Point(10, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(27, 26);
            this.label12.TabIndex = 0;
            this.label12.Text = "CLK";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(133, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(553, 123);
            this.panel1.TabIndex = 150;
            // 
            // linkCommSettings
            // 
            this.linkCommSettings.AutoSize = true;
            this.linkCommSettings.Location = new System.Drawing.Point(123, 99);
            this.linkCommSettings.Name = "linkCommSettings";
            this.linkCommSettings.Size = new System.Drawing.Size(114, 13);
            this.linkCommSettings.TabIndex = 145;
            this.linkCommSettings.TabStop = true;
            this.linkCommSettings.Text = "MOSI-MISO Settings...";
            this.linkCommSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCommSettings_LinkClicked);
            // 
            // guiInteractiveSourceDODI
            // 
            this.guiInteractiveSourceDODI.Location = new System.Drawing.Point(8, 16);
            this.guiInteractiveSourceDODI.MaxLength = 16;
            this.guiInteractiveSourceDODI.Name = "guiInteractiveSourceDODI";
            this.guiInteractiveSourceDODI.Size = new System.Drawing.Size(128, 45);
            this.guiInteractiveSourceDODI.TabIndex = 0;
            // 
            // guiFileSourceDODI
            // 
            this.guiFileSourceDODI.Location = new System.Drawing.Point(8, 8);
            this.guiFileSourceDODI.Name = "guiFileSourceDODI";
            this.guiFileSourceDODI.Size = new System.Drawing.Size(352, 48);
            this.guiFileSourceDODI.TabIndex = 88;
            // 
            // guiInteractiveDestinationDODI
            // 
            this.guiInteractiveDestinationDODI.Location = new System.Drawing.Point(8, 16);
            this.guiInteractiveDestinationDODI.Name = "guiInteractiveDestinationDODI";
            this.guiInteractiveDestinationDODI.Size = new System.Drawing.Size(128, 45);
            this.guiInteractiveDestinationDODI.TabIndex = 0;
            // 
            // guiFileDestinationDODI
            // 
            this.guiFileDestinationDODI.Location = new System.Drawing.Point(8, 8);
            this.guiFileDestinationDODI.Name = "guiFileDestinationDODI";
            this.guiFileDestinationDODI.Size = new System.Drawing.Size(352, 48);
            this.guiFileDestinationDODI.TabIndex = 98;
            // 
            // guiInteractiveDestinationUSRT
            // 
            this.guiInteractiveDestinationUSRT.Location = new System.Drawing.Point(8, 16);
            this.guiInteractiveDestinationUSRT.Name = "guiInteractiveDestinationUSRT";
            this.guiInteractiveDestinationUSRT.Size = new System.Drawing.Size(128, 45);
            this.guiInteractiveDestinationUSRT.TabIndex = 0;
            // 
            // guiFileDestinationUSRT
            // 
            this.guiFileDestinationUSRT.Location = new System.Drawing.Point(8, 8);
            this.guiFileDestinationUSRT.Name = "guiFileDestinationUSRT";
            this.guiFileDestinationUSRT.Size = new System.Drawing.Size(352, 48);
            this.guiFileDestinationUSRT.TabIndex = 101;
            // 
            // guiInteractiveSourceUSRT
            // 
            this.guiInteractiveSourceUSRT.Location = new System.Drawing.Point(8, 16);
            this.guiInteractiveSourceUSRT.MaxLength = 16;
            this.guiInteractiveSourceUSRT.Name = "guiInteractiveSourceUSRT";
            this.guiInteractiveSourceUSRT.Size = new System.Drawing.Size(128, 45);
            this.guiInteractiveSourceUSRT.TabIndex = 0;
            // 
            // guiFileSourceUSRT
            // 
            this.guiFileSourceUSRT.Location = new System.Drawing.Point(8, 8);
            this.guiFileSourceUSRT.Name = "guiFileSourceUSRT";
            this.guiFileSourceUSRT.Size = new System.Drawing.Size(352, 48);
            this.guiFileSourceUSRT.TabIndex = 91;
            // 
            // SerialGUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(689, 391);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimizeBox = false;
            this.Name = "SerialGUI";
            this.TabText = "Serial IO";
            this.Text = "BitBang IO";
            this.Resize += new System.EventHandler(this.SerialGUI_Resize);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SerialGUI_FormClosing);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tabMode.ResumeLayout(false);
            this.tabDODI.ResumeLayout(false);
            this.tabDOSource.ResumeLayout(false);
            this.tabDOInteractive.ResumeLayout(false);
            this.tabDOInteractive.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDoGap)).EndInit();
            this.groupDataOut.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericDoNum)).EndInit();
            this.tabDOFile.ResumeLayout(false);
            this.tabDIDestination.ResumeLayout(false);
            this.tabDIInteractive.ResumeLayout(false);
            this.groupDataIn.ResumeLayout(false);
            this.tabDIFile.ResumeLayout(false);
            this.tabSPI.ResumeLayout(false);
            this.tabRXDestination.ResumeLayout(false);
            this.tabRXInteractive.ResumeLayout(false);
            this.groupCharacterIn.ResumeLayout(false);
            this.tabRXFile.ResumeLayout(false);
            this.tabTXSource.ResumeLayout(false);
            this.tabTXInteractive.ResumeLayout(false);
            this.tabTXInteractive.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericTXGap)).EndInit();
            this.groupCharacterOut.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericTXNum)).EndInit();
            this.tabTXFile.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericClockPulse)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericResetPulseLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabOutputDisablerFromFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabOutputDisablerInteractive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabInputDisablerToFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabInputDisablerInteractive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabModeDisablerUSRT)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTabModeDisablerDODI)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

		}


        #endregion

        /// <summary>
        /// Start and Stop share one spot; sending Start to the back shows Stop while the clock
        /// runs.
        /// </summary>
        private void buttonClockStart_Click(object sender, System.EventArgs e) {
            buttonClockStart.SendToBack();
            theSystem.startClock();
        }

        /// <summary>
        /// Sending Stop to the back shows Start again.
        /// </summary>
        private void buttonClockStop_Click(object sender, System.EventArgs e) {
            buttonClockStop.SendToBack();
            theSystem.stopClock();
        }

        /// <summary>
        /// Checks the typed frequency against the selected domain's range and applies it, then
        /// turns the graph off above 50 Hz and restores it at 50 Hz or below.
        /// </summary>
        private void buttonSet_Click(object sender, System.EventArgs e) {
            CableInterface.Serial.FreqDomain domain = (CableInterface.Serial.FreqDomain) comboFreqMode.SelectedItem;
            int f = 0;
            try {
                f = System.Convert.ToInt32(textFreq.Text);
            } catch {
                // Text that does not parse becomes 0, so it is rejected below unless the domain's
                // low bound is 0 or less; for example, "abc" with low = 1 shows the error.
                f = 0;
            }

            if (f < domain.low ||
                f > domain.high) {
                MessageBox.Show("Invalid frequency! Must be an integer between " 
                    + domain.low + " and " + domain.high + ".", "Error!");
                return;
            }

            // The same value is passed for both frequency arguments.
            theSystem.setFreq(comboFreqMode.SelectedIndex, f, f);

            if (f > 50) {
                // The checked state is only saved while the box is enabled. For example, graph on,
                // then 100 Hz saves true and disables the box; 200 Hz keeps true because the box
                // is disabled; 10 Hz turns the graph back on.
                if (checkGraph.Enabled)
                    GraphWasEnabled = checkGraph.Checked;
                checkGraph.Enabled = false;
                disableGraph();
            } else {
                checkGraph.Enabled = true;
                if (GraphWasEnabled) {
                    enableGraph();
                }
            }
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged, whose handler calls back here; on that second
        /// entry Checked is already false, so it goes no deeper, and theGraph.disable can run
        /// twice.
        /// </summary>
        private void disableGraph() {
            checkGraph.Checked = false;
            theGraph.disable();
        }

        /// <summary>
        /// Same re-entry through CheckedChanged as disableGraph, with enable.
        /// </summary>
        private void enableGraph() {
            checkGraph.Checked = true;
            theGraph.enable();
        }

        private void buttonClockPulse_Click(object sender, System.EventArgs e) {
            // The count comes from a box limited to 1..99, default 3.
            theSystem.pulseClk((int) numericClockPulse.Value);
        }

        private void buttonClockHigh_Click(object sender, System.EventArgs e) {
            // Driving CLK by hand shows the Start button again, as after Stop.
            buttonClockStop.SendToBack();
            // The line is cleared before one bit is sent, the same clear-then-send pattern used
            // for RST and ext.
            theSystem.clear(CableInterface.Serial.line.clk);
            theSystem.sendBit(CableInterface.Serial.line.clk, CableInterface.Serial.bit.one);
        }

        private void buttonClockLow_Click(object sender, System.EventArgs e) {
            buttonClockStop.SendToBack();
            theSystem.clear(CableInterface.Serial.line.clk);
            theSystem.sendBit(CableInterface.Serial.line.clk, CableInterface.Serial.bit.zero);
        }

        private void buttonResetPulse_Click(object sender, System.EventArgs e) {
            // Pulse length in clock cycles, 1..99, default 3.
            theSystem.pulseRst((int) numericResetPulseLength.Value);
        }

        /// <summary>
        /// The reset buttons drive the reset line (rst).
        /// </summary>
        private void buttonRSTHigh_Click(object sender, System.EventArgs e) {
            theSystem.clear(CableInterface.Serial.line.rst);
            theSystem.sendBit(CableInterface.Serial.line.rst, CableInterface.Serial.bit.one);
        }

        private void buttonRSTLow_Click(object sender, System.EventArgs e) {
            theSystem.clear(CableInterface.Serial.line.rst);
            theSystem.sendBit(CableInterface.Serial.line.rst, CableInterface.Serial.bit.zero);
        }

        private int overlayCycleStep = 0;

		private void button3_Click(object sender, System.EventArgs e) {
			overlayCycleStep++;
			if (overlayCycleStep == 1) {
                pictureTabModeDisablerDODI.BringToFront();
                pictureTabOutputDisablerInteractive.BringToFront();
                pictureTabInputDisablerInteractive.BringToFront();
			}
			if (overlayCycleStep==2) {
                pictureTabModeDisablerUSRT.BringToFront();
                pictureTabOutputDisablerFromFile.BringToFront();
                pictureTabInputDisablerToFile.BringToFront();
			}
			if (overlayCycleStep==3) {
                pictureTabModeDisablerDODI.SendToBack();
                pictureTabOutputDisablerInteractive.SendToBack();
                pictureTabInputDisablerInteractive.SendToBack();
                pictureTabModeDisablerUSRT.SendToBack();
                pictureTabOutputDisablerFromFile.SendToBack();
                pictureTabInputDisablerToFile.SendToBack();

				tabMode.Enabled = false;
			}
			if (overlayCycleStep==4) {
				tabMode.Enabled = true;
				overlayCycleStep = 0;
			}
        }

        /// <summary>
        /// Sends the interactive MOSI-MISO value num times with gap clock cycles between,
        /// optionally changing the value each time with the chosen function.
        /// </summary>
        private void buttonDoSend_Click(object sender, System.EventArgs e) {
            // Marked busy and redrawn before sending, so the overlays cover the tab headers while
            // sendDo runs.
            OutProcessState = ProcessState.Busy;
            UpdateControls();
            int num = Convert.ToInt32(numericDoNum.Value);
            int gap = Convert.ToInt32(numericDoGap.Value);
            // A selection of "---" or no selection matches no case and stays none.
            Serial.action dataAction = Serial.action.none;
            switch ((string) comboDOFunction.SelectedItem) {
                case "inc":
                    dataAction = Serial.action.inc;
                    break;
                case "dec":
                    dataAction = Serial.action.dec;
                    break;
                case "shl":
                    dataAction = Serial.action.shl;
                    break;
                case "shr":
                    dataAction = Serial.action.shr;
                    break;
                case "rol":
                    dataAction = Serial.action.rol;
                    break;
                case "ror":
                    dataAction = Serial.action.ror;
                    break;
                case "rnd":
                    dataAction = Serial.action.rnd;
                    break;
            }
            // MOSI-MISO sends pass 0 data bits and no parity; those arguments are only filled from
            // the USRT settings.
            theSystem.sendDo(guiInteractiveSourceDODI, Serial.serialMode.DODI,
                num, gap, 0, Serial.parity.None, dataAction);
            OutProcessState = ProcessState.Idle;
            UpdateControls();
        }

        /// <summary>
        /// Index 0 is the MOSI-MISO tab and index 1 the USRT tab, in the order the designer adds
        /// them.
        /// </summary>
        private void tabMode_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (tabMode.SelectedIndex == 0) {
                CommMode = Mode.DODI;
                // Re-applying the stored results picks this mode's sync configuration again, since
                // the other mode may have switched it.
                DODISettingsSaveResults(CurrentDODISettings);
                theSystem.clear(CableInterface.Serial.line.ext);
                // Only the interactive reader is restarted; a file receive is started from its own
                // button.
                if (InInteraction == Interaction.Interactive)
                    startInteractiveDODIRead();
            } else {
                CommMode = Mode.USRT;
                // Picks the USRT sync configuration; the comparisons inside see no change, so only
                // the configuration and no GUI settings are updated.
                SPISettingsSaveResults(CurrentSPISettings);
                // USRT mode leaves the data output line (ext) high; DODI mode only clears it.
                theSystem.clear(CableInterface.Serial.line.ext);
                theSystem.sendBit(CableInterface.Serial.line.ext, CableInterface.Serial.bit.one);
                if (InInteraction == Interaction.Interactive)
                    startInteractiveUSRTRead();
            }
            UpdateControls();
        }

        private void startInteractiveDODIRead() {
            // MOSI-MISO reads use 0 data bits, no frame check and no parity.
            theSystem.readDiInfinite(guiInteractiveDestinationDODI, Serial.serialMode.DODI, 0, false, Serial.parity.None);
        }

		/// <summary>
		/// Selecting Interactive restarts the MOSI-MISO reader at once; selecting To File only
		/// records the choice, and reading to a file starts from buttonDIFileReceive.
		/// </summary>
		private void tabDIDestination_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (tabDIDestination.SelectedIndex == 0) {
                InInteraction = Interaction.Interactive;
                startInteractiveDODIRead();
            } else {
                InInteraction = Interaction.UseFile;
            }
            UpdateControls();
        }

		/// <summary>
		/// Only records the source; the send buttons on each tab decide what is sent.
		/// </summary>
		private void tabDOSource_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (tabDOSource.SelectedIndex == 0) {
				OutInteraction = Interaction.Interactive;
			} else {
				OutInteraction = Interaction.UseFile;
            }
            UpdateControls();
		}

        /// <summary>
        /// USRT counterpart of buttonDoSend_Click; it takes the frame from CurrentSPISettings and
        /// never applies a data function.
        /// </summary>
        private void buttonTXSend_Click(object sender, System.EventArgs e) {
            OutProcessState = ProcessState.Busy;
            UpdateControls();
            int num = Convert.ToInt32(numericTXNum.Value);
            int gap = Convert.ToInt32(numericTXGap.Value);

            theSystem.sendDo(guiInteractiveSourceUSRT, Serial.serialMode.SPI,
                num, gap, CurrentSPISettings.dataBitNum, CurrentSPISettings.dataParity, Serial.action.none);
            OutProcessState = ProcessState.Idle;
            UpdateControls();
        }

        /// <summary>
        /// Reads with the current USRT frame; SPISettingsSaveResults calls this again after storing
        /// new settings.
        /// </summary>
        private void startInteractiveUSRTRead() {
            theSystem.readDiInfinite(guiInteractiveDestinationUSRT, Serial.serialMode.SPI, 
                CurrentSPISettings.dataBitNum, CurrentSPISettings.FrameCheck, CurrentSPISettings.dataParity);
        }

		/// <summary>
		/// Same as tabDIDestination_SelectedIndexChanged, but for the USRT reader.
		/// </summary>
		private void tabRXDestination_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (tabRXDestination.SelectedIndex == 0) {
                InInteraction = Interaction.Interactive;
                startInteractiveUSRTRead();
			} else {
				InInteraction = Interaction.UseFile;
			}
            UpdateControls();
		}

		private void tabTXSource_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (tabTXSource.SelectedIndex == 0) {
				OutInteraction = Interaction.Interactive;
			} else {
				OutInteraction = Interaction.UseFile;
            }
            UpdateControls();
		}

        private void buttonDOHigh_Click(object sender, System.EventArgs e) {
            // Clears ext and then drives it high, as with the other manual line buttons.
            theSystem.clear(CableInterface.Serial.line.ext);
            theSystem.sendBit(CableInterface.Serial.line.ext, CableInterface.Serial.bit.one);
        }

        private void buttonDOLow_Click(object sender, System.EventArgs e) {
            theSystem.clear(CableInterface.Serial.line.ext);
            theSystem.sendBit(CableInterface.Serial.line.ext, CableInterface.Serial.bit.zero);
        }

        private void buttonDOFileSend_Click(object sender, System.EventArgs e) {
            OutProcessState = ProcessState.Busy;
            UpdateControls();
            // A file is sent once (num 1, gap 0), as MOSI-MISO with no parity and no data
            // function.
            theSystem.sendDo(guiFileSourceDODI, Serial.serialMode.DODI, 
                1, 0, 0, Serial.parity.None, Serial.action.none);
            OutProcessState = ProcessState.Idle;
            UpdateControls();
        }

        /// <summary>
        /// Copies the USRT data bit count into the file source's bit size, but only while that
        /// control is enabled; a value outside its Minimum..Maximum throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void linkTXSetToUSRT_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            if (guiFileSourceUSRT.numericBitSize.Enabled)
                guiFileSourceUSRT.numericBitSize.Value = CurrentSPISettings.dataBitNum;
        }

        /// <summary>
        /// One button toggles the file receive on InProcessState: Idle starts reading into the file
        /// destination and relabels the button, Busy stops the read and restores it.
        /// </summary>
        private void buttonDIFileReceive_Click(object sender, System.EventArgs e) {
            if (InProcessState == ProcessState.Idle) {
                InProcessState = ProcessState.Busy;
                buttonDIFileReceive.Text = "Stop receiving file";
                UpdateControls();
                theSystem.readDiInfinite(guiFileDestinationDODI, Serial.serialMode.DODI, 0, false, Serial.parity.None);
            } else {
                // Both the infinite read and the read task are stopped, in this order.
                theSystem.stopDiInfinite();
                theSystem.stopReadTask();
                buttonDIFileReceive.Text = "Receive file";
                InProcessState = ProcessState.Idle;
                // The interactive reader is not restarted here; it restarts when the Interactive
                // destination tab is selected again.
                UpdateControls();
            }
        }

        /// <summary>
        /// USRT counterpart of buttonDIFileReceive_Click, reading with the current USRT frame.
        /// </summary>
        private void buttonRXFileAction_Click(object sender, System.EventArgs e) {
            if (InProcessState == ProcessState.Idle) {
                InProcessState = ProcessState.Busy;
                buttonRXFileAction.Text = "Stop receiving file";
                UpdateControls();
                theSystem.readDiInfinite(guiFileDestinationUSRT, Serial.serialMode.SPI,
                    CurrentSPISettings.dataBitNum, CurrentSPISettings.FrameCheck, CurrentSPISettings.dataParity);
            } else {
                theSystem.stopDiInfinite();
                theSystem.stopReadTask();

                buttonRXFileAction.Text = "Receive file";
                InProcessState = ProcessState.Idle;
                UpdateControls();
            }
        }

        /// <summary>
        /// Same as linkTXSetToUSRT_LinkClicked, for the file destination's bit size.
        /// </summary>
        private void linkRXSetToUSRT_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            if (guiFileDestinationUSRT.numericBitSize.Enabled)
                guiFileDestinationUSRT.numericBitSize.Value = CurrentSPISettings.dataBitNum;
        }

        /// <summary>
        /// USRT file send, once and with no gap, using the data bit count and parity from the USRT
        /// settings.
        /// </summary>
        private void buttonTXFileSend_Click(object sender, System.EventArgs e) {
            OutProcessState = ProcessState.Busy;
            UpdateControls();
            theSystem.sendDo(guiFileSourceUSRT, Serial.serialMode.SPI, 
                1, 0, CurrentSPISettings.dataBitNum, CurrentSPISettings.dataParity, Serial.action.none);
            OutProcessState = ProcessState.Idle;
            UpdateControls();
        }

		private void SerialGUI_Resize(object sender, System.EventArgs e) {
		}

		private void SerialGUI_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            // The graph is shut down before the serial system that feeds it.
            theGraph.shutDown();
            theSystem.shutDown();
        }

        /// <summary>
        /// Opens the settings window for the current mode with the current results, unless it is
        /// already open; saving it comes back through the delegate set in the constructor.
        /// </summary>
        private void linkCommSettings_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
            if (CommMode == Mode.DODI) {
                if (!theDODISettings.WindowOn) {
                    theDODISettings.ShowWindow(CurrentDODISettings);
                }
            } else {
                if (!theSPISettings.WindowOn) {
                    theSPISettings.ShowWindow(CurrentSPISettings);
                }
            }
        }

        private void buttonDoCancel_Click(object sender, System.EventArgs e) {
            // Cancel clears the data output line (ext).
            theSystem.clear(CableInterface.Serial.line.ext);
        }

        /// <summary>
        /// Only clears ext; unlike the switch into USRT mode, it does not drive the line high
        /// afterwards.
        /// </summary>
        private void buttonTxCancel_Click(object sender, System.EventArgs e) {
            theSystem.clear(CableInterface.Serial.line.ext);
        }

        /// <summary>
        /// Keeps the graph in step with the box; enableGraph and disableGraph set Checked
        /// themselves, which raises this event once more.
        /// </summary>
        private void checkGraph_CheckedChanged(object sender, System.EventArgs e) {
            if (checkGraph.Checked)
                enableGraph();
            else
                disableGraph();
        }
    }
}
