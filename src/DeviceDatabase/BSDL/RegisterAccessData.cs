/*
 * Names a register and gives its bit length and the names of the instructions that select it,
 * stored in an array of instruction names.
 */
using System.Collections.Generic;

namespace DeviceDatabase.BSDL
{
	public class RegisterAccessData
	{
		// レジスタの名前
		public string RegisterName
		{
			get { return registerName; }
			internal set { registerName = value; }
		}

		// レジスタのビット長
		public int BitLength
		{
			get { return bitLength; }
			internal set { bitLength = value; }
		}

		// 設定された命令の数
		public int InstructionCount
		{
			// The count is the array's length, so it only works once the array has been assigned.
			get { return instructions.Length; }
		}

		/// <summary>
		/// i番目の命令を返します．
		/// </summary>
		public string this[int i]
		{
			get {
				if(i < 0 || i >= instructions.Length) throw new System.IndexOutOfRangeException();
				return instructions[i];
			}
			// Unlike the getter, this has no bounds check of its own; a bad index raises the
			// array's own exception.
			internal set { instructions[i] = value; }
		}

		// レジスタの名前
		private string registerName = "";
		// レジスタのビット長
		private int bitLength;
		// 設定された命令
		private string[] instructions;

		/// <summary>
		/// RegisterAccessDataクラスの非公開インスタンスの初期化子です．
		/// </summary>
		internal RegisterAccessData()
		{
		}

		public IEnumerator<string> Instructions()
		{
			for(int i = 0; i < instructions.Length; i++) {
				yield return instructions[i];
			}
		}
	}
}
