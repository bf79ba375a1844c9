/*
 * Owns the vendor nodes of the device tree and a flat list of the devices in it, which the tree
 * nodes keep up to date. The tree is read from one binary file when the database is created (a
 * root count, then each vendor node as JTAGTreeNode writes it) and written back by Save, which
 * creates the file the first time. The device list is guarded by a lock, because the cables look
 * devices up from worker threads while the database window edits the tree on the UI thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DeviceDatabase
{
    /// <summary>
    /// Defines the JTAG device database.
    /// </summary>
    public class JTAGDeviceDatabase
    {
        private string fileName;
        private List<JTAGTreeNode> rootNodes = new List<JTAGTreeNode>();
        private List<JTAGDeviceData> deviceDataList = new List<JTAGDeviceData>();
        private object lockObject = new object();

        /// <summary>
        /// Creates a new instance of <see cref="JTAGDeviceDatabase"/> from the database file
        /// beside the executable.
        /// </summary>
        public JTAGDeviceDatabase()
            : this(Path.Combine(Application.StartupPath, "JTAGDeviceDatabase.dat"))
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="JTAGDeviceDatabase"/> and loads the given file;
        /// the database starts empty when the file does not exist yet.
        /// </summary>
        /// <param name="fileName"></param>
        public JTAGDeviceDatabase(string fileName)
        {
            this.fileName = fileName;
            if (!File.Exists(fileName))
            {
                return;
            }
            using (BinaryReader br = new BinaryReader(File.OpenRead(fileName)))
            {
                int rootNodeCount = br.ReadInt32();
                for (int i = 0; i < rootNodeCount; i++)
                {
                    // The node is loaded before it is put anywhere, so its Depth is 0; LoadFrom
                    // registers the devices through AddDeviceData.
                    JTAGTreeNode rootNode = new JTAGTreeNode(this);
                    rootNode.LoadFrom(br);
                    rootNodes.Add(rootNode);
                }
            }
        }

        /// <summary>
        /// Gets the device whose ID code matches under its ID mask, or null for an unknown code.
        /// </summary>
        /// <param name="idCode"></param>
        public JTAGDeviceData this[uint idCode]
        {
            get
            {
                lock (lockObject)
                {
                    foreach (JTAGDeviceData deviceData in deviceDataList)
                    {
                        // A device whose dialog is open is passed over, as its values may be
                        // written at any moment.
                        if (!deviceData.IsEditing &&
                            ((idCode & deviceData.DeviceIDMask) == (deviceData.DeviceIDCode & deviceData.DeviceIDMask)))
                        {
                            return deviceData;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the vendor nodes; they can be shown by one tree view at a time.
        /// </summary>
        internal JTAGTreeNode[] GetTreeNodes()
        {
            return rootNodes.ToArray();
        }

        /// <summary>
        /// Creates a vendor node; the caller adds it to its tree view.
        /// </summary>
        internal JTAGTreeNode AddNewRootNode(string text)
        {
            JTAGTreeNode rootNode = new JTAGTreeNode(this);
            rootNode.Text = text;
            rootNodes.Add(rootNode);
            return rootNode;
        }

        internal void RemoveRootNode(JTAGTreeNode rootNode)
        {
            rootNodes.Remove(rootNode);
        }

        internal void AddDeviceData(JTAGDeviceData deviceData)
        {
            lock (lockObject)
            {
                deviceDataList.Add(deviceData);
            }
        }

        internal void RemoveDeviceData(JTAGDeviceData deviceData)
        {
            lock (lockObject)
            {
                deviceDataList.Remove(deviceData);
            }
        }

        /// <summary>
        /// Writes the tree to the database file. A temporary file is written first, so a failed
        /// save leaves the previous file whole.
        /// </summary>
        public void Save()
        {
            string tempFileName = fileName + ".tmp";
            using (BinaryWriter bw = new BinaryWriter(File.Create(tempFileName)))
            {
                bw.Write(rootNodes.Count);
                foreach (JTAGTreeNode rootNode in rootNodes)
                {
                    rootNode.SaveTo(bw);
                }
            }
            File.Delete(fileName);
            File.Move(tempFileName, fileName);
        }
    }
}
