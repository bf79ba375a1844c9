/*
 * Describes one instruction: its name, its code bytes, the code's bit length and a private flag,
 * with setters internal to the assembly. The bit length is stored separately and is not derived
 * from the byte count.
 */
using System;
using System.Collections.Generic;

namespace DeviceDatabase.BSDL
{
	public class JTAGInstructionData
	{
		#region public プロパティ

		// 命令の名前
		public string InstructionName
		{
			get { return instructionName; }
			internal set { instructionName = value; }
		}

		// 命令コード
		public byte[] InstructionCode
		{
			// The getter copies the array, but the internal setter stores the caller's array
			// itself. Because the field starts null, reading this before a code is set throws
			// NullReferenceException.
			get {
				byte[] array = new byte[instructionCode.Length];
				instructionCode.CopyTo(array, 0);
				return array;
			}
			internal set { instructionCode = value; }
		}

		// 命令コードのビット長
		public int BitLength
		{
			get { return bitLength; }
			internal set { bitLength = value; }
		}

		// 用途が未定義の命令ならばtrue
		public bool IsPrivate
		{
			get { return isPrivate; }
			internal set { isPrivate = value; }
		}
		#endregion

		// 命令の名前
		private string instructionName = "";
		// 命令コード
		private byte[] instructionCode;
		// 命令コードのビット長
		private int bitLength;
		// 用途が未定義の命令ならばtrue
		private bool isPrivate;

		/// <summary>
		/// JTAGInstructionsクラスの非公開インスタンスの初期化子です．
		/// </summary>
		internal JTAGInstructionData()
		{
		}
	}
}
