/*
 * Edits two buffer sizes, a read threshold and two optional timeouts, and hands them to the caller
 * through a callback. The caller passes that callback to the constructor, then calls ShowWindow
 * with the current values to fill the fields. OK parses every field and, only when all of them
 * parse, builds a new IOSettingsResults, raises SaveResultsEvent and hides the form. Cancel only
 * hides it. In both directions a timeout of zero means the timeout is off.
 */
using System;
using System.Windows.Forms;


namespace GUI
{
    public partial class IOSettingsForm : Form
    {
        internal delegate void SaveResultsDelegate(IOSettingsResults res);


        private bool p_WindowOn;


        internal event SaveResultsDelegate SaveResultsEvent;


        /// <summary>
        /// The given callback is subscribed here, so buttonIOSet_Click can raise the event without
        /// any further setup.
        /// </summary>
        internal IOSettingsForm(SaveResultsDelegate SaveResultsProc)
        {
            InitializeComponent();
            SaveResultsEvent += new SaveResultsDelegate(SaveResultsProc);
            p_WindowOn = false;
        }


        internal void ShowWindow(IOSettingsResults res)
        {
            textReadBuffer.Text = res.ReadBuffer.ToString();
            textWriteBuffer.Text = res.WriteBuffer.ToString();

            // Only a positive timeout ticks the box. For zero or less, the text box keeps its
            // earlier text (for example the designer's 500), so ticking the box again offers that
            // value.
            if (res.ReadTimeout > 0)
            {
                textReadTimeout.Text = res.ReadTimeout.ToString();
                checkReadTimeout.Checked = true;
            }
            else
            {
                checkReadTimeout.Checked = false;
            }

            if (res.WriteTimeout > 0)
            {
                textWriteTimeout.Text = res.WriteTimeout.ToString();
                checkWriteTimeout.Checked = true;
            }
            else
            {
                checkWriteTimeout.Checked = false;
            }

            textReadThreshold.Text = res.ReadThreshold.ToString();

            // Show is modeless, so this returns at once and the results arrive later through
            // SaveResultsEvent.
            p_WindowOn = true;
            this.Show();
        }


        internal bool WindowOn
        {
            get { return p_WindowOn; }
        }


        /// <summary>
        /// Each field goes through Convert.ToInt32 in turn. The first one it rejects (empty,
        /// non-numeric or outside the int range) shows a message and returns, leaving the dialog
        /// open with nothing sent.
        /// </summary>
        private void buttonIOSet_Click(object sender, EventArgs e)
        {
            int read_threshold;
            try
            {
                read_threshold = Convert.ToInt32(textReadThreshold.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Illegal numeric format for read threshold");
                return;
            }

            int read_buffer;
            try
            {
                read_buffer = Convert.ToInt32(textReadBuffer.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Illegal numeric format for read buffer size");
                return;
            }

            int write_buffer;
            try
            {
                write_buffer = Convert.ToInt32(textWriteBuffer.Text);
            }
            catch (Exception)
            {
                MessageBox.Show("Illegal numeric format for write buffer size");
                return;
            }

            // An unticked box gives 0 without its text being read, which matches how ShowWindow
            // treats 0 as off.
            int read_timeout = 0;
            if (checkReadTimeout.Checked)
            {
                try
                {
                    read_timeout = Convert.ToInt32(textReadTimeout.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Illegal numeric format for read timeout");
                    return;
                }
            }

            int write_timeout = 0;
            if (checkWriteTimeout.Checked)
            {
                try
                {
                    write_timeout = Convert.ToInt32(textWriteTimeout.Text);
                }
                catch (Exception)
                {
                    MessageBox.Show("Illegal numeric format for write timeout");
                    return;
                }
            }

            IOSettingsResults res = new IOSettingsResults();
            res.ReadBuffer = read_buffer;
            res.WriteBuffer = write_buffer;
            res.ReadTimeout = read_timeout;
            res.WriteTimeout = write_timeout;
            res.ReadThreshold = read_threshold;

            SaveResultsEvent(res);
            this.Hide();
            p_WindowOn = false;
        }

        private void buttonCancel_Click_1(object sender, EventArgs e)
        {
            this.Hide();
            p_WindowOn = false;
        }

        /// <summary>
        /// The title-bar close only hides the dialog, so it is not disposed.
        /// </summary>
        private void IOSettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
                p_WindowOn = false;
            }
        }
    }
}
