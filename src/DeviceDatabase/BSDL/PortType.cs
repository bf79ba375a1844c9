/*
 * Port directions; In is 0, so a new PortData starts as In.
 */
namespace DeviceDatabase.BSDL
{
	public enum PortType
	{
		In,
		Out,
		Buffer,
		InOut,
		Linkage,
	}
}
