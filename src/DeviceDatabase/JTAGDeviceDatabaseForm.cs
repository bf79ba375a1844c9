/*
 * Shows the device database as a tree of vendors (depth 0), device families (depth 1) and devices
 * (depth 2) in a dockable window. The current node is kept in selectedTreeNode from mouse clicks,
 * selection changes and the Delete key, and the context menu enables its items from that node's
 * depth. The add and rename items turn on label editing and start an edit, and AfterLabelEdit
 * applies or rejects the new text and turns editing off again. Closing the window saves the
 * database and empties the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace DeviceDatabase
{
    /// <summary>
    /// Defines a JTAG device database management form.
    /// </summary>
    public class JTAGDeviceDatabaseForm : 
        WeifenLuo.WinFormsUI.Docking.DockContent
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuItemNewVendor;
        private System.Windows.Forms.ToolStripMenuItem menuItemNewFamily;
        private System.Windows.Forms.ToolStripMenuItem menuItemNewDevice;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuItemRename;
        private System.Windows.Forms.ToolStripMenuItem menuItemDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem menuItemProperties;
        
        private JTAGDeviceDatabase deviceDatabase;
        /// <summary>
        /// Node the menu commands act on; it is null after a click on empty space, which leaves
        /// only the new vendor item enabled.
        /// </summary>
        private JTAGTreeNode selectedTreeNode;
        /// <summary>
        /// These counters only grow and are kept per window, so default names read New vendor 1,
        /// New vendor 2 and so on; deleting or renaming a node does not reset them.
        /// </summary>
        private int newVendorCount = 0;
        private int newDeviceFamilyCount = 0;
        private int newDeviceCount = 0;

        /// <summary>
        /// Releases the unmanaged resources used by the device database form and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources. 
        /// </param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Initializes the device database form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = 
                new System.ComponentModel.ComponentResourceManager(typeof(JTAGDeviceDatabaseForm));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemNewVendor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemNewFamily = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemNewDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemRename = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.ContextMenuStrip = this.contextMenuStrip1;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.HideSelection = false;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(337, 480);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyUp);
            this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemNewVendor,
            this.menuItemNewFamily,
            this.menuItemNewDevice,
            this.toolStripSeparator1,
            this.menuItemRename,
            this.menuItemDelete,
            this.toolStripSeparator2,
            this.menuItemProperties});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(168, 148);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // menuItemNewVendor
            // 
            this.menuItemNewVendor.Name = "menuItemNewVendor";
            this.menuItemNewVendor.Size = new System.Drawing.Size(167, 22);
            this.menuItemNewVendor.Text = "Add new vendor";
            this.menuItemNewVendor.Click += new System.EventHandler(this.menuItemNewVendor_Click);
            // 
            // menuItemNewFamily
            // 
            this.menuItemNewFamily.Name = "menuItemNewFamily";
            this.menuItemNewFamily.Size = new System.Drawing.Size(167, 22);
            this.menuItemNewFamily.Text = "Add new device family";
            this.menuItemNewFamily.Click += new System.EventHandler(this.menuItemNewFamily_Click);
            // 
            // menuItemNewDevice
            // 
            this.menuItemNewDevice.Name = "menuItemNewDevice";
            this.menuItemNewDevice.Size = new System.Drawing.Size(167, 22);
            this.menuItemNewDevice.Text = "Add new device";
            this.menuItemNewDevice.Click += new System.EventHandler(this.menuItemNewDevice_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(164, 6);
            // 
            // menuItemRename
            // 
            this.menuItemRename.Name = "menuItemRename";
            this.menuItemRename.Size = new System.Drawing.Size(167, 22);
            this.menuItemRename.Text = "Rename";
            this.menuItemRename.Click += new System.EventHandler(this.menuItemRename_Click);
            // 
            // menuItemDelete
            // 
            this.menuItemDelete.Name = "menuItemDelete";
            this.menuItemDelete.Size = new System.Drawing.Size(167, 22);
            this.menuItemDelete.Text = "Delete";
            this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(164, 6);
            // 
            // menuItemProperties
            // 
            this.menuItemProperties.Name = "menuItemProperties";
            this.menuItemProperties.Size = new System.Drawing.Size(167, 22);
            this.menuItemProperties.Text = "Device properties...";
            this.menuItemProperties.Click += new System.EventHandler(this.menuItemProperties_Click);
            // 
            // JTAGDeviceDatabaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(337, 480);
            this.Controls.Add(this.treeView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "JTAGDeviceDatabaseForm";
            this.TabText = "JTAG device database";
            this.Text = "JTAG device database";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.JTAGDeviceDatabaseForm_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Creates a new instance of the device database form.
        /// </summary>
        /// <param name="deviceDatabase"></param>
        public JTAGDeviceDatabaseForm(JTAGDeviceDatabase deviceDatabase)
        {
            InitializeComponent();
            // The sorter is set before the nodes are added, so the tree is ordered by it from the
            // start.
            this.treeView1.TreeViewNodeSorter = new TreeNodeSorter();

            this.deviceDatabase = deviceDatabase;

            // BeginUpdate and EndUpdate hold off repainting while the whole tree is replaced.
            this.treeView1.BeginUpdate();
            this.treeView1.Nodes.Clear();
            this.treeView1.Nodes.AddRange(deviceDatabase.GetTreeNodes());
            this.treeView1.EndUpdate();
        }

        private void treeView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Right clicks also select the node under the cursor, so the context menu opened by
            // that click works on it; a click on empty space selects nothing and sets the field to
            // null.
            if ((e.Button == MouseButtons.Left) || (e.Button == MouseButtons.Right))
            {
                selectedTreeNode = treeView1.GetNodeAt(e.X, e.Y) as JTAGTreeNode;
                treeView1.SelectedNode = selectedTreeNode;
            }
        }

        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Keeps the field in step when the selection moves by keyboard.
            this.selectedTreeNode = treeView1.SelectedNode as JTAGTreeNode;            
        }

        private void treeView1_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // A null label means the edit was cancelled; the text is then left as it was.
            if (e.Label != null)
            {
                if (e.Label.Length > 0)
                {
                    // The edit is ended before the text is set, and RefreshNodePosition then runs
                    // with the new name already in place.
                    e.Node.EndEdit(false);
                    JTAGTreeNode node = e.Node as JTAGTreeNode;
                    node.Text = e.Label;
                    node.RefreshNodePosition();
                    treeView1.SelectedNode = node;
                }
                else
                {
                    // Cancel the label edit action.
                    e.CancelEdit = true;
                    e.Node.EndEdit(true);
                }
            }
            // Label editing is switched off after every edit, whatever the outcome, so names can
            // only be changed through the menu commands, which switch it on again first.
            treeView1.LabelEdit = false;
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (selectedTreeNode == null)
            {
                menuItemNewVendor.Enabled = true;
                menuItemNewFamily.Enabled = false;
                menuItemNewDevice.Enabled = false;
                menuItemRename.Enabled = false;
                menuItemDelete.Enabled = false;
                menuItemProperties.Enabled = false;
                return;
            }

            // Example: on a family (depth 1) the user can add a family or a device and rename or
            // delete it, but cannot add a vendor or open properties.
            switch (selectedTreeNode.Depth)
            {
                case 0: // Vendor
                    menuItemNewVendor.Enabled = true;
                    menuItemNewFamily.Enabled = true;
                    menuItemNewDevice.Enabled = false;
                    menuItemRename.Enabled = true;
                    menuItemDelete.Enabled = true;
                    menuItemProperties.Enabled = false;
                    break;
                case 1: // Device family
                    menuItemNewVendor.Enabled = false;
                    menuItemNewFamily.Enabled = true;
                    menuItemNewDevice.Enabled = true;
                    menuItemRename.Enabled = true;
                    menuItemDelete.Enabled = true;
                    menuItemProperties.Enabled = false;
                    break;
                case 2: // Device
                    menuItemNewVendor.Enabled = false;
                    menuItemNewFamily.Enabled = false;
                    menuItemNewDevice.Enabled = true;
                    menuItemRename.Enabled = true;
                    menuItemDelete.Enabled = true;
                    menuItemProperties.Enabled = true;
                    break;
            }
        }

        private void menuItemNewVendor_Click(object sender, System.EventArgs e)
        {
            newVendorCount++;
            JTAGTreeNode newNode = deviceDatabase.AddNewRootNode("New vendor " + newVendorCount.ToString());
            treeView1.Nodes.Add(newNode);
            treeView1.SelectedNode = newNode;            
            // LabelEdit must be true before BeginEdit, which throws otherwise in Windows Forms.
            treeView1.LabelEdit = true;
            if (!newNode.IsEditing) 
            {
                newNode.BeginEdit();
            }
        }

        private void menuItemNewFamily_Click(object sender, System.EventArgs e)
        {
            newDeviceFamilyCount++;
            string newNodeText = "New device family " + newDeviceFamilyCount.ToString();
            JTAGTreeNode addedNode;
            // On a vendor the family goes under it; on a family it becomes a sibling under the
            // same vendor. The menu allows only depth 0 or 1 here.
            if (selectedTreeNode.Depth == 0)
            {
                addedNode = selectedTreeNode;
                addedNode.Expand();
            }
            else
            {
                addedNode = selectedTreeNode.Parent as JTAGTreeNode;
            }
            // AddNewNode on the parent returns the new child; unlike the vendor case, the form
            // does not add it to the tree itself.
            addedNode = addedNode.AddNewNode(newNodeText);
            treeView1.SelectedNode = addedNode;
            treeView1.LabelEdit = true;
            if (!addedNode.IsEditing)
            {
                addedNode.BeginEdit();
            }
        }

        private void menuItemNewDevice_Click(object sender, System.EventArgs e)
        {
            newDeviceCount++;
            string newNodeText = "New device " + newDeviceCount.ToString();
            JTAGTreeNode addedNode;
            // On a family the device goes under it; on a device it becomes a sibling under the
            // same family.
            if (selectedTreeNode.Depth == 1)
            {
                addedNode = selectedTreeNode;
                addedNode.Expand();
            }
            else
            {
                addedNode = selectedTreeNode.Parent as JTAGTreeNode;
            }
            addedNode = addedNode.AddNewNode(newNodeText);
            treeView1.SelectedNode = addedNode;
            treeView1.LabelEdit = true;
            if (!addedNode.IsEditing)
            {
                addedNode.BeginEdit();
            }
        }

        private void menuItemRename_Click(object sender, System.EventArgs e)
        {
            treeView1.LabelEdit = true;
            if (!selectedTreeNode.IsEditing)
            {
                selectedTreeNode.BeginEdit();
            }
        }

        private void menuItemDelete_Click(object sender, System.EventArgs e)
        {
            DialogResult result = MessageBox.Show(this, "Are you sure to delete the selected item?", "Delete",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Only a Yes answer removes the selected node.
            if (result == DialogResult.Yes)
            {
                selectedTreeNode.Remove();
            }
        }

        private void treeView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The field is refreshed from the tree first, and nothing happens when no node is
                // selected; the delete then goes through the same confirmation as the menu.
                selectedTreeNode = treeView1.SelectedNode as JTAGTreeNode;
                if (selectedTreeNode != null)
                {
                    menuItemDelete_Click(this, EventArgs.Empty);
                }
            }
        }

        private void menuItemProperties_Click(object sender, System.EventArgs e)
        {            
            // The dialog's result is not used here.
            selectedTreeNode.DeviceData.Edit(this);
        }

        private void JTAGDeviceDatabaseForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The database is saved on every close, before the tree is emptied.
            deviceDatabase.Save();
            treeView1.Nodes.Clear();
        }
    }
}
