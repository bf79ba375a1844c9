/*
 * Cell functions; Input is 0, which is also BoundaryScanCellData's default.
 */
namespace DeviceDatabase.BSDL
{
	public enum BoundaryScanCellType
	{
		Input,
		Output2,
		Output3,
		Control,
		ControlR,
		Internal,
		Clock,
		Bidir,
		ObserveOnly,
	}
}
