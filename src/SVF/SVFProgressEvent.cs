/*
 * Defines a handler signature that takes the sender object and an SVFProgressEventArgs instance.
 */
namespace SVF
{
	public delegate void SVFProgressEventDelegate(object sender, SVFProgressEventArgs e);

}
