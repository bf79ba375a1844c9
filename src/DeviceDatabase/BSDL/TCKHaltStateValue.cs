/*
 * TCK halt options; Low is 0 and therefore BSDLData's default.
 */
namespace DeviceDatabase.BSDL
{
	public enum TCKHaltStateValue
	{
		Low,
		Both,
	}
}
