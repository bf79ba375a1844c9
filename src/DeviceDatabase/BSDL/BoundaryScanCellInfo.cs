/*
 * Cell kinds BC0 to BC10; their declared order gives them the values 0 to 10.
 */
namespace DeviceDatabase.BSDL
{
	public enum BoundaryScanCellInfo
	{
		BC0,
		BC1,
		BC2,
		BC3,
		BC4,
		BC5,
		BC6,
		BC7,
		BC8,
		BC9,
		BC10,
	}
}
