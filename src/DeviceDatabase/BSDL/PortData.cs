/*
 * Describes one logical port. A vector port's pin names are stored in an array sized at
 * construction and indexed relative to FirstIndex, so port index i maps to slot i - FirstIndex.
 * PinCount is worked out from the bounds as LastIndex - FirstIndex + 1: bounds 0..7 give 8, and a
 * scalar port with both bounds at 0 gives 1.
 */
using System;
using System.Collections.Generic;

namespace DeviceDatabase.BSDL
{
	public class PortData
	{
		#region public 列挙定数

		// ポートの種類
		public PortType PortType
		{
			get { return portType; }
			internal set { portType = value; }
		}
		#endregion

		#region public プロパティ

		// ポートの名前
		public string PortName
		{
			get { return portName; }
			internal set { portName = value; }
		}

		// ベクターポートならばtrue
		public bool IsVector
		{
			get { return isVector; }
			internal set { isVector = value; }
		}

		// ベクターポートならば最初のインデックス
		public int FirstIndex
		{
			get { return firstIndex; }
			internal set { firstIndex = value; }
		}

		// ベクターポートならば最後のインデックス
		public int LastIndex
		{
			get { return lastIndex; }
			internal set { lastIndex = value; }
		}

		// ポートに属するピンの数
		public int PinCount
		{
			get { return lastIndex - firstIndex + 1; }
		}
		#endregion

		// ポートの名前
		private string portName = "";
		// ポートの種類
		private PortType portType;
		// ベクターポートならばtrue
		private bool isVector;
		// ベクターポートならば最初のインデックス
		private int firstIndex;
		// ベクターポートならば最後のインデックス
		private int lastIndex;
		// ポートに属するピン
		private string[] pins;

		/// <summary>
		/// PortDataクラスの非公開インスタンスの初期化子です．
		/// </summary>
		internal PortData(int pinCount)
		{
			// The array length must equal LastIndex - FirstIndex + 1, or the indexer's bounds
			// check will not match the storage.
			pins = new string[pinCount];
		}

		// i番目のピンの名前
		public string this[int i]
		{
			get {
				// For example, with bounds 4..7, i = 6 reads pins[2], and i = 3 or i = 8 throws.
				if(i < firstIndex || i > lastIndex) throw new IndexOutOfRangeException();
				return pins[i - firstIndex];
			}
			internal set {
				if(i < firstIndex || i > lastIndex) throw new IndexOutOfRangeException();
				pins[i - firstIndex] = value;
			}
		}

		public IEnumerator<string> Pins()
		{
			// Walks the array in storage order, not by port index, and yields null for slots that
			// were never set.
			for(int i = 0; i < pins.Length; i++) {
				yield return pins[i];
			}
		}
	}
}
