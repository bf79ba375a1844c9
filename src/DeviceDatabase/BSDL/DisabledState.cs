/*
 * Pin states when disabled; Z is 0, the default of an unset field.
 */
namespace DeviceDatabase.BSDL
{
	public enum DisabledState
	{
		Z,
		Weak0,
		Weak1,
		Pull0,
		Pull1,
	}
}
