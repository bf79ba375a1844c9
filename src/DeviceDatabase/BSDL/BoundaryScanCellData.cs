/*
 * Describes one boundary scan cell, with internal setters so that values are filled in inside the
 * assembly. A controlCellIndex of -1 marks a cell with no control cell: ControlCellPresent tests
 * for a value of 0 or more, and ControlCellIndex, DisableValue and DisabledState all throw
 * InvalidOperationException while it is negative. A control index must therefore be set before the
 * other two can be read. Until they are set, cells default to BC1, Input, an empty port name and
 * SafeValue.X.
 */
namespace DeviceDatabase.BSDL
{
	public class BoundaryScanCellData
	{
		#region public プロパティ

		// バウンダリスキャンセルのインデックス
		public int CellIndex
		{
			get { return cellIndex; }
			internal set { cellIndex = value; }
		}

		// セルの名前
		public BoundaryScanCellInfo CellInfo
		{
			get { return cellInfo; }
			internal set { cellInfo = value; }
		}

		// セルに関連付けられているポートの名前
		public string PortName
		{
			get { return portName; }
			internal set { portName = value; }
		}

		// cellIndexが表すバウンダリスキャンセルがportNameの名前が指すポートのどのビットに対応しているかを表すためのインデックス
		public int PortIndex
		{
			get { return portIndex; }
			internal set { portIndex = value; }
		}

		// バウンダリスキャンセルの種類
		public BoundaryScanCellType CellType
		{
			get { return cellType; }
			internal set { cellType = value; }
		}

		// セーフ値
		public SafeValue SafeValue
		{
			get { return safeValue; }
			internal set { safeValue = value; }
		}

		// 制御用セルのインデックスがあるならばtrue
		public bool ControlCellPresent
		{
			get { return controlCellIndex >= 0; }
		}

		// 制御用セルのインデックス
		public int ControlCellIndex
		{
			get {
				if(controlCellIndex < 0) throw new System.InvalidOperationException();
				return controlCellIndex;
			}
			internal set { controlCellIndex = value; }
		}

		// 制御用セルがあり，その値が非アクティブ状態なら真
		public int DisableValue
		{
			// Guarded by the control index, not by its own -1 default, so a cell whose control
			// index was set but whose disable value was not returns -1.
			get {
				if(controlCellIndex < 0) throw new System.InvalidOperationException();
				return disableValue;
			}
			internal set { disableValue = value; }
		}

		// 制御用セルがあり，デバイスの状態が非アクティブ状態なら真
		public DisabledState DisabledState
		{
			// DisabledState starts at its zero value, Z, when only the control index has been set.
			get {
				if(controlCellIndex < 0) throw new System.InvalidOperationException();
				return disabledState;
			}
			internal set { disabledState = value; }
		}
		#endregion

		// バウンダリスキャンセルのインデックス
		private int cellIndex;
		// セルの名前
		private BoundaryScanCellInfo cellInfo = BoundaryScanCellInfo.BC1;
		// セルに関連付けられているポートの名前
		private string portName = "";
		// cellIndexが表すバウンダリスキャンセルがportNameの名前が指すポートのどのビットに対応しているかを表すためのインデックス
		private int portIndex;
		// バウンダリスキャンセルの種類
		private BoundaryScanCellType cellType = BoundaryScanCellType.Input;
		// セーフ値
		private SafeValue safeValue = SafeValue.X;
		// 制御用セルのインデックス
		private int controlCellIndex = -1;
		// 制御用セルがあり，その値が非アクティブな状態になるならば真
		private int disableValue = -1;
		// 制御用セルがあり，デバイスの状態が非アクティブ状態なら真
		private DisabledState disabledState;

		/// <summary>
		/// BoundaryScanCellDataクラスの非公開インスタンスの初期化子です．
		/// </summary>
		internal BoundaryScanCellData()
		{
		}
	}
}
