/*
 * A tree node for a three-level tree: vendor nodes at depth 0, family nodes at depth 1 and device
 * nodes at depth 2. Each device node is tied to a JTAGDeviceData held in a shared
 * JTAGDeviceDatabase. Adding, renaming, removing and loading keep that database in step. Adding a
 * child under a family creates and registers data, changing Text rewrites the name fields below
 * the node, and Remove unregisters every device data under the node. SaveTo and LoadFrom share one
 * recursive layout: child count, text, then either device data or the children.
 */
using System.IO;
using System.Windows.Forms;

namespace DeviceDatabase
{
	internal class JTAGTreeNode : TreeNode
	{
		#region public プロパティ

		public int Depth
		{
			get {
				int depth = 0;
				// Counts ancestors, so a root is 0; it is recomputed on every call.
				for(TreeNode node = Parent; node != null; node = node.Parent) depth++;
				return depth;
			}
		}

		public JTAGDeviceData DeviceData
		{
			get {
				// Only device nodes carry data, so reading it at any other depth throws.
				if(Depth != 2) throw new System.InvalidOperationException();
				return deviceData;
			}
			set { deviceData = value; }
		}

		/// <summary>
		/// Hides base.Text with new, so assignments made through a plain TreeNode reference skip
		/// the refresh. Assigning the same text returns early.
		/// </summary>
		public new string Text
		{
			get { return base.Text; }
			set {
				if(base.Text == value) return;
				base.Text = value;
				RefreshDeviceData();
			}
		}

		#endregion

		private JTAGDeviceDatabase deviceDatabase;
		private JTAGDeviceData deviceData;

		internal JTAGTreeNode(JTAGDeviceDatabase deviceDatabase)
		{
			this.deviceDatabase = deviceDatabase;
		}

		public JTAGTreeNode AddNewNode(string text)
		{
			JTAGTreeNode newNode = new JTAGTreeNode(deviceDatabase);
			// The child is attached before its Text is set so that RefreshDeviceData can read
			// Parent.Text and Parent.Parent.Text.
			Nodes.Add(newNode);
			// Depth 1 is this node, a family, so the new child is a device node and needs
			// registered data.
			if(Depth == 1) {
				newNode.deviceData = new JTAGDeviceData(deviceDatabase);
				deviceDatabase.AddDeviceData(newNode.deviceData);
			}
			newNode.Text = text;
			return newNode;
		}

		public void Remove()
		{
			// Unregisters device data from the device level upward: for a vendor, every
			// grandchild; for a family, every child; for a device, itself. Only then is the node
			// detached.
			switch(Depth) {
				case 0:
					for(int i = 0; i < Nodes.Count; i++) {
						for(int j = 0; j < Nodes[i].Nodes.Count; j++) {
							JTAGTreeNode deviceNode = (JTAGTreeNode)Nodes[i].Nodes[j];
							deviceDatabase.RemoveDeviceData(deviceNode.deviceData);
						}
					}
					// A vendor node is also dropped from the database's root list.
					deviceDatabase.RemoveRootNode(this);
					break;
				case 1:
					for(int i = 0; i < Nodes.Count; i++) {
						JTAGTreeNode node = (JTAGTreeNode)Nodes[i];
						deviceDatabase.RemoveDeviceData(node.deviceData);
					}
					break;
				case 2:
					deviceDatabase.RemoveDeviceData(deviceData);
					break;
			}
			base.Remove();
		}

		public void RefreshNodePosition()
		{
			JTAGTreeNode parentNode = (JTAGTreeNode)Parent;
			TreeView treeView = TreeView;
			// Removing and re-adding puts the node wherever Nodes.Add places it, inside
			// BeginUpdate/EndUpdate so the view redraws once.
			treeView.BeginUpdate();
			if(parentNode != null) {
				base.Remove();
				parentNode.Nodes.Add(this);
			} else {
				treeView.Nodes.Remove(this);
				treeView.Nodes.Add(this);
			}
			treeView.EndUpdate();
		}

		private void RefreshDeviceData()
		{
			// Device nodes copy their own text and their ancestors' text into their data. Higher
			// nodes recurse, so renaming a vendor updates every device below it. deviceData is
			// null during LoadFrom, because Text is set before the data exists.
			if(Depth >= 2) {
				if(deviceData != null) {
					deviceData.DeviceName = Text;
					deviceData.DeviceFamily = Parent.Text;
					deviceData.VendorName = Parent.Parent.Text;
				}
			} else {
				for(int i = 0; i < Nodes.Count; i++) {
					JTAGTreeNode node = (JTAGTreeNode)Nodes[i];
					node.RefreshDeviceData();
				}
			}
		}

		public void LoadFrom(BinaryReader br)
		{
			// The child count is written first; for a device node it is read but not used.
			int nodeCount = br.ReadInt32();
			Text = br.ReadString();
			if(Depth == 2) {
				deviceData = new JTAGDeviceData(deviceDatabase);
				// The names are copied here because the Text assignment above ran while deviceData
				// was still null.
				deviceData.DeviceName = Text;
				deviceData.DeviceFamily = Parent.Text;
				deviceData.VendorName = Parent.Parent.Text;
				deviceData.LoadFrom(br);
				// The data is registered only after it has loaded fully.
				deviceDatabase.AddDeviceData(deviceData);
			} else {
				for(int i = 0; i < nodeCount; i++) {
					JTAGTreeNode treeNode = new JTAGTreeNode(deviceDatabase);
					// The child is attached before it loads, so its Depth and Parent are correct
					// during the recursion.
					Nodes.Add(treeNode);
					treeNode.LoadFrom(br);
				}
			}
		}

		public void SaveTo(BinaryWriter bw)
		{
			// Writes in the same order LoadFrom reads: the count, the text, then the payload.
			bw.Write(Nodes.Count);
			bw.Write(Text);
			if(Depth == 2) {
				deviceData.SaveTo(bw);
			} else {
				for(int i = 0; i < Nodes.Count; i++) {
					JTAGTreeNode node = (JTAGTreeNode)Nodes[i];
					node.SaveTo(bw);
				}
			}
		}
	}
}
