/*
 * Holds one catalogue device's vendor, family and name plus its instruction register length, ID
 * code and ID mask, and lets the user change them in a modal dialog. Only the three numeric
 * settings go through LoadFrom and SaveTo, as three 32-bit integers in a fixed order. While the
 * dialog is open an editing flag is set under a private lock, so IsEditing can be read from
 * another thread.
 */
using System.Windows.Forms;
using System.IO;

namespace DeviceDatabase
{
    /// <summary>
    /// Defines a device data in the JTAG database.
    /// </summary>
    public class JTAGDeviceData
    {
        private JTAGDeviceDatabase deviceDatabase;
        private string vendorName;
        private string deviceFamily;
        private string deviceName;
        /// <summary>
        /// A fresh entry starts with a length of 2, an ID code of 0 and a mask of all ones
        /// (0xFFFFFFFF); LoadFrom overwrites all three.
        /// </summary>
        private int instructionRegisterLength = 2;
        private uint deviceIDCode;
        private uint deviceIDMask = 0xFFFFFFFF;

        private object lockObject = new object();
        private bool isEditing;

        /// <summary>
        /// Creates a new instance of <see cref="JTAGDeviceData"/>.
        /// </summary>
        /// <param name="deviceDatabase"></param>
        internal JTAGDeviceData(JTAGDeviceDatabase deviceDatabase)
        {
            this.deviceDatabase = deviceDatabase;
        }

        /// <summary>
        /// Gets/sets the vendor name.
        /// </summary>
        public string VendorName
        {
            get { return vendorName; }
            internal set { vendorName = value; }
        }

        /// <summary>
        /// Gets/sets the device family.
        /// </summary>
        public string DeviceFamily
        {
            get { return deviceFamily; }
            internal set { deviceFamily = value; }
        }

        /// <summary>
        /// Gets/sets the device name.
        /// </summary>
        public string DeviceName
        {
            get { return deviceName; }
            internal set { deviceName = value; }
        }

        /// <summary>
        /// Gets/sets the instruction register length.
        /// </summary>
        public int InstructionRegisterLength
        {
            get { return instructionRegisterLength; }
            internal set { instructionRegisterLength = value; }
        }

        /// <summary>
        /// Gets/sets the device ID code.
        /// </summary>
        public uint DeviceIDCode
        {
            get { return deviceIDCode; }
            internal set { deviceIDCode = value; }
        }

        /// <summary>
        /// Gets/sets the device ID mask.
        /// </summary>
        public uint DeviceIDMask
        {
            get { return deviceIDMask; }
            internal set { deviceIDMask = value; }
        }

        /// <summary>
        /// Shows the device data edit dialog box.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public bool Edit(IWin32Window owner)
        {
            try
            {
                // The flag is set under the same lock that IsEditing reads, before the dialog is
                // created.
                lock (lockObject)
                {
                    isEditing = true;
                }

                // The dialog is given this instance; only DialogResult.OK makes Edit return true,
                // and any other way of closing it returns false. The dialog is disposed on return.
                using (JTAGDeviceDataForm deviceDataForm = new JTAGDeviceDataForm(this))
                {
                    return (deviceDataForm.ShowDialog(owner) == DialogResult.OK);
                }
            }
            finally
            {
                // Runs on every exit, including an exception from the dialog, so the flag never
                // stays set after Edit returns.
                lock (lockObject)
                {
                    isEditing = false;
                }
            }
        }

        /// <summary>
        /// Reads in the same order SaveTo writes: length, ID code, then mask.
        /// </summary>
        internal void LoadFrom(BinaryReader br)
        {
            instructionRegisterLength = br.ReadInt32();
            // In the default unchecked context the cast keeps the bits, so a stored -1 comes back
            // as 0xFFFFFFFF.
            deviceIDCode = (uint)br.ReadInt32();
            deviceIDMask = (uint)br.ReadInt32();
        }

        internal void SaveTo(BinaryWriter bw)
        {
            bw.Write(instructionRegisterLength);
            bw.Write((int)deviceIDCode);
            bw.Write((int)deviceIDMask);
        }

        public bool IsEditing
        {
            get 
            {
                lock (lockObject)
                {
                    return isEditing;
                }                
            }
        }
    }
}
