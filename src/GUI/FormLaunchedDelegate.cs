using WeifenLuo.WinFormsUI.Docking;

namespace GUI
{
    /// <summary>
    /// Asks the main window to show a form: where to dock it, whether to split, and the side and
    /// proportion of the split.
    /// </summary>
    public delegate void FormLaunchedDelegate(DockContent theForm, DockState state, bool split, DockAlignment alignment, double proportion);
}
