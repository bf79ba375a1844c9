/*
 * Replaces the docking panel's default auto-hide tab strip with one whose background uses the
 * system light control colour.
 */
using WeifenLuo.WinFormsUI;
using System.Drawing;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;

namespace GUI {
    /**
     * Custom AutoHideStrip to overide the default tab colors
     */
    public class AutoHideStripOverride : AutoHideStripVS2003
    {
        /// <summary>
        /// GUI.AutoHideStripOverride constructor.  This is a simple class to do nothing but override the default constructor and set the background of the GridLineStrip to a light gray.
        /// </summary>
        /// <param name="dockPanel">DockPanel-- parent DockPanel that the DockStrip is being drawn onto.</param>
        protected internal AutoHideStripOverride(DockPanel dockPanel) : base(dockPanel)
        {
            // The base constructor has already run at this point, so this colour replaces the
            // background it set.
            base.BackColor = SystemColors.ControlLight;
        }
    }
}
