/*
 * Holds the contents of one device's BSDL description: single values such as names, lengths, ID
 * and user codes, and collections of ports, pins, instructions, register access entries and
 * boundary scan cells. Most collections are kept twice, as a dictionary keyed by name and as a
 * list in order, and both must be filled together so that counts, index getters and name getters
 * agree. The fields are internal, so they are set from inside the assembly, and the public getters
 * only read them. Readers get copies of byte arrays. Absent optional registers and bad indexes
 * raise exceptions instead of returning defaults.
 */
using System;
using System.Collections.Generic;

namespace DeviceDatabase.BSDL
{
	public class BSDLData
	{
		#region public プロパティ

		// エンティティ名
		public string DeviceName
		{
			get { return deviceName; }
		}
		// パッケージ名
		public string PackageName
		{
			get { return packageName; }
		}
		// Logical Port Descriptionフィールドの数
		public int PortCount
		{
			// Counts come from the ordered lists, not from the dictionaries, so a name entered
			// twice in a dictionary still counts once per list entry.
			get { return logicalPortList.Count; }
		}
		// ピン数
		public int PinCount
		{
			// Returns the stored pinCount field instead of counting pinList, so the two values are
			// set independently.
			get { return pinCount; }
		}
		// Standard Instructionsフィールドの数
		public int InstructionCount
		{
			get { return instructionList.Count; }
		}
		// Register Accessフィールドの数
		public int RegisterAccessCount
		{
			get { return registerAccessList.Count; }
		}
		// Component Conformanceフィールドの値
		public string ComponentConformance
		{
			get { return componentConformance; }
		}
		// Max Frequencyフィールドの値
		public double MaxTCKFrequency
		{
			get { return maxTCKFrequency; }
		}
		// TCK Haltフィールドの値
		public TCKHaltStateValue TCKHaltStateValue
		{
			get { return tckHaltStateValue; }
		}
		// TRSTが存在するならばtrue
		public bool TRSTAvailable
		{
			get { return trstAvailable; }
		}
		// Instruction Lenghフィールドの値
		public int InstructionRegisterLength
		{
			// Is 2 until it is assigned.
			get { return instructionRegisterLength; }
		}
		// Instruction Captureフィールドの値
		public byte[] InstructionCaptureValue
		{
			get {
				// Returns a copy so callers cannot change the stored capture bits; with the
				// default empty array the copy is also empty.
				byte[] array = new byte[instructionCaptureValue.Length];
				Array.Copy(instructionCaptureValue, array, instructionCaptureValue.Length);
				return array;
			}
		}
		// Instruction Captureフィールドのマスクの値
		public byte[] InstructionCaptureMask
		{
			// Copies the same way as InstructionCaptureValue, so value and mask arrays can be
			// compared byte by byte after reading.
			get {
				byte[] array = new byte[instructionCaptureMask.Length];
				Array.Copy(instructionCaptureMask, array, instructionCaptureMask.Length);
				return array;
			}
		}
		// ID_CodeRegisterのデータが存在するならばtrue
		public bool IDCodeRegisterAvailable
		{
			get { return idcodeRegisterAvailable; }
		}
		// ID_Codeフィールドの値
		public uint DeviceIDCode
		{
			get {
				// The code is only meaningful when the ID code register was found; otherwise the
				// getter throws instead of returning the default 0.
				if(!idcodeRegisterAvailable) throw new InvalidOperationException();
				return deviceIDCode;
			}
		}
		// ID_Codeフィールドのマスクの値
		public uint DeviceIDMask
		{
			get {
				// Guarded like DeviceIDCode even though the mask starts at 0xffffffff, so a device
				// without the register never shows a mask.
				if(!idcodeRegisterAvailable) throw new InvalidOperationException();
				return deviceIDMask;
			}
		}
		// User_Codeフィールドのデータが存在するならばtrue
		public bool UserCodeRegisterAvailable
		{
			get { return userCodeRegisterAvailable; }
		}
		// User_Codeフィールドの値
		public uint UserCodeRegisterValue
		{
			get {
				// The user code starts at 0xffffffff and its mask at 0, but neither can be read
				// until userCodeRegisterAvailable is true.
				if(!userCodeRegisterAvailable) throw new InvalidOperationException();
				return userCodeRegisterValue;
			}
		}
		// User_Codeフィールドのマスクの値
		public uint UserCodeRegisterMask
		{
			get {
				if(!userCodeRegisterAvailable) throw new InvalidOperationException();
				return userCodeRegisterMask;
			}
		}
		// Boundary_Lenghフィールドの値
		public int BoundaryScanRegisterLength
		{
			get { return boundaryScanRegisterLength; }
		}
		#endregion

		// エンティティ名
		internal string deviceName = "";
		// パッケージ名
		internal string packageName = "";
		// Logical Port Descriptionフィールドの値のハッシュテーブル
		internal Dictionary<string, PortData> logicalPorts = new Dictionary<string, PortData>();
		// Logical Port Descriptionフィールドの値のリスト
		internal List<PortData> logicalPortList = new List<PortData>();
		// ピン数
		internal int pinCount;
		// Component Conformanceフィールドの値
		internal string componentConformance = "";
		// ピンのハッシュテーブル
		internal Dictionary<string, PinData> pins = new Dictionary<string, PinData>();
		// ピンのリスト
		internal List<PinData> pinList = new List<PinData>();
		// Max Frequencyフィールドの値
		internal double maxTCKFrequency;
		// TCK Haltフィールドの値
		internal TCKHaltStateValue tckHaltStateValue;
		// TRSTが存在するならばtrue
		internal bool trstAvailable;
		// Instruction Lengthフィールドの値
		internal int instructionRegisterLength = 2;
		// Standard Instructionsフィールドのハッシュテーブル
		internal Dictionary<string, JTAGInstructionData> instructions = new Dictionary<string, JTAGInstructionData>();
		// Standard Instructionsフィールドのリスト
		internal List<JTAGInstructionData> instructionList = new List<JTAGInstructionData>();
		// Instruction Captureフィールドの値
		internal byte[] instructionCaptureValue = new byte[0];
		// Instruction Captureフィールドのマスクの値
		internal byte[] instructionCaptureMask = new byte[0];
		// ID_CodeRegisterのデータが存在するならばtrue
		internal bool idcodeRegisterAvailable;
		// ID_Codeフィールドの値
		internal uint deviceIDCode;
		// ID_Codeフィールドのマスクの値
		internal uint deviceIDMask = 0xffffffff;
		// User_Codeフィールドのデータが存在するならばtrue
		internal bool userCodeRegisterAvailable;
		// User_Codeフィールドの値
		internal uint userCodeRegisterValue = 0xffffffff;
		// User_Codeフィールドのマスクの値
		internal uint userCodeRegisterMask;
		// Register Accessフィールドのハッシュテーブル
		internal Dictionary<string, RegisterAccessData> registerAccess = new Dictionary<string, RegisterAccessData>();
		// Register Accessフィールドのリスト
		internal List<RegisterAccessData> registerAccessList = new List<RegisterAccessData>();
		// Boundary_Lenghフィールドの値
		internal int boundaryScanRegisterLength;
		// Port_Nameフィールドの値が"_Input"で終わるピン以外の全部のピンのセルのハッシュテーブル
		internal Dictionary<string, BoundaryScanCellData> outputCells = new Dictionary<string, BoundaryScanCellData>();
		// Port_Nameフィールドの値が"_Output"で終わるピン以外の全部のピンのセルのハッシュテーブル
		internal Dictionary<string, BoundaryScanCellData> inputCells = new Dictionary<string, BoundaryScanCellData>();
		// 全部のピンのセルのリスト
		internal List<BoundaryScanCellData> cellList = new List<BoundaryScanCellData>();

		/// <summary>
		/// BSDLDataクラスの初期化子です．
		/// </summary>
		internal BSDLData()
		{
		}

		/// <summary>
		/// Logical_Port_Description_Listフィールドのi番目のデータを返します．
		/// </summary>
		public PortData GetPortData(int i)
		{
			// Checks the bounds itself, so callers see IndexOutOfRangeException rather than the
			// list's ArgumentOutOfRangeException; the other index getters do the same.
			if(i < 0 || i >= logicalPortList.Count) throw new IndexOutOfRangeException();
			return logicalPortList[i];
		}

		/// <summary>
		/// Logical_Port_Description_Listフィールドの指定した名前のデータを返します．
		/// </summary>
		public PortData GetPortData(string name)
		{
			// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException and a
			// null name throws ArgumentNullException; the other name getters behave the same way.
			return logicalPorts[name];
		}

		/// <summary>
		/// Returns an IEnumerator rather than an IEnumerable, so callers drive MoveNext themselves
		/// and cannot use it directly in foreach. It reads the list by index at each step, so
		/// entries added between steps are included.
		/// </summary>
		public IEnumerator<PortData> Ports()
		{
			for(int i = 0; i < logicalPortList.Count; i++) {
				yield return logicalPortList[i];
			}
		}

		/// <summary>
		/// Pin_Mapフィールドのi番目のデータを返します．
		/// </summary>
		public PinData GetPinData(int i)
		{
			if(i < 0 || i >= pinList.Count) throw new IndexOutOfRangeException();
			return pinList[i];
		}

		/// <summary>
		/// Pin_Mapフィールドの指定した名前のデータを返します．
		/// </summary>
		public PinData GetPinData(string name)
		{
			return pins[name];
		}

		public IEnumerator<PinData> Pins()
		{
			for(int i = 0; i < pinList.Count; i++) {
				yield return pinList[i];
			}
		}

		/// <summary>
		/// Standard_Instructionsフィールドのi番目のデータを返します．
		/// </summary>
		public JTAGInstructionData GetInstructionData(int i)
		{
			if(i < 0 || i >= instructionList.Count) throw new IndexOutOfRangeException();
			return instructionList[i];
		}

		/// <summary>
		/// Standard_Instructionsフィールドの指定した名前のデータを返します．
		/// </summary>
		public JTAGInstructionData GetInstructionData(string name)
		{
			return instructions[name];
		}

		public IEnumerator<JTAGInstructionData> Instructions()
		{
			for(int i = 0; i < instructionList.Count; i++) {
				yield return instructionList[i];
			}
		}

		/// <summary>
		/// Register_Accessフィールドのi番目のデータを返します．
		/// </summary>
		public RegisterAccessData GetRegisterAccessData(int i)
		{
			if(i < 0 || i >= registerAccessList.Count) throw new IndexOutOfRangeException();
			return registerAccessList[i];
		}

		/// <summary>
		/// Register_Accessフィールドの指定した名前のデータを返します．
		/// </summary>
		public RegisterAccessData GetRegisterAccessData(string name)
		{
			return registerAccess[name];
		}

		public IEnumerator<RegisterAccessData> RegisterAccess()
		{
			for(int i = 0; i < registerAccessList.Count; i++) {
				yield return registerAccessList[i];
			}
		}

		/// <summary>
		/// Boundary_Registerフィールドのi番目のデータを返します．
		/// </summary>
		public BoundaryScanCellData GetBoundaryScanCellData(int i)
		{
			// The index is the position in cellList, which is not necessarily the cell's CellIndex
			// value.
			if(i < 0 || i >= cellList.Count) throw new IndexOutOfRangeException();
			return cellList[i];
		}

		// Boundary_Registerフィールドの指定したデータを返します．
		public BoundaryScanCellData GetInputBoundaryScanCellData(PinData pin)
		{
			// A scalar port is looked up by its bare name, and a vector pin by name plus index in
			// parentheses; for example, pin index 3 of vector port D looks up "D(3)". A missing
			// key throws KeyNotFoundException.
			if(!pin.Port.IsVector) {
				return inputCells[pin.Port.PortName];
			} else {
				return inputCells[pin.Port.PortName + "(" + pin.Index + ")"];
			}
		}

		// Boundary_Registerフィールドの指定したデータを返します．
		public BoundaryScanCellData GetOutputBoundaryScanCellData(PinData pin)
		{
			// Builds the same key as the input lookup but searches outputCells, so a pin may have
			// a cell in one dictionary and not in the other.
			if(!pin.Port.IsVector) {
				return outputCells[pin.Port.PortName];
			} else {
				return outputCells[pin.Port.PortName + "(" + pin.Index + ")"];
			}
		}

		public IEnumerator<BoundaryScanCellData> BoundaryScanCells()
		{
			for(int i = 0; i < cellList.Count; i++) {
				yield return cellList[i];
			}
		}
	}
}
