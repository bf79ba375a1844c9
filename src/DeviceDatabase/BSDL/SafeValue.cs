/*
 * Safe values; BoundaryScanCellData defaults to X, not to the zero value Low.
 */
namespace DeviceDatabase.BSDL
{
	public enum SafeValue
	{
		Low,
		High,
		X,
	}
}
