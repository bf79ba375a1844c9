/*
 * Tests BSDL loading. A small device description is written to a temporary file and loaded through
 * BSDLFile, then its entity, instruction, IDCODE and port data are checked. Further tests cover an
 * instruction with several opcodes and a file cut off inside an attribute.
 */
using System.IO;

using DeviceDatabase.BSDL;
using Xunit;

namespace HardwareTool.Tests
{
    public class BsdlTests
    {
        // A small device without REGISTER_ACCESS, written in lower case as BSDL files usually are.
        private const string Tiny =
            "-- a small test device\n" +
            "entity TINY is\n" +
            "  generic (PHYSICAL_PIN_MAP : string := \"DIP8\");\n" +
            "  port (TDI, TMS, TCK : in bit;\n" +
            "        TDO : out bit;\n" +
            "        IO : inout bit_vector(0 to 1));\n" +
            "  use STD_1149_1_2001.all;\n" +
            "  attribute COMPONENT_CONFORMANCE of TINY : entity is \"STD_1149_1_2001\";\n" +
            "  attribute PIN_MAP of TINY : entity is PHYSICAL_PIN_MAP;\n" +
            "  constant DIP8 : PIN_MAP_STRING := \"TDI:1, TMS:2, TCK:3, TDO:4, \" &\n" +
            "     \"IO:(5,6)\";\n" +
            "  attribute TAP_SCAN_IN of TDI : signal is true;\n" +
            "  attribute TAP_SCAN_MODE of TMS : signal is true;\n" +
            "  attribute TAP_SCAN_OUT of TDO : signal is true;\n" +
            "  attribute TAP_SCAN_CLOCK of TCK : signal is (10.0e6, BOTH);\n" +
            "  attribute INSTRUCTION_LENGTH of TINY : entity is 4;\n" +
            "  attribute INSTRUCTION_OPCODE of TINY : entity is\n" +
            "     \"BYPASS (1111), EXTEST (0000), IDCODE (0001)\";\n" +
            "  attribute INSTRUCTION_CAPTURE of TINY : entity is \"xx01\";\n" +
            "  attribute IDCODE_REGISTER of TINY : entity is\n" +
            "     \"XXXX\" & \"0000000000000001\" & \"00000001001\" & \"1\";\n" +
            "  attribute BOUNDARY_LENGTH of TINY : entity is 2;\n" +
            "  attribute BOUNDARY_REGISTER of TINY : entity is\n" +
            "     \"1 (BC_1, IO(1), bidir, X, 0, 0, Z), \" &\n" +
            "     \"0 (BC_1, IO(0), bidir, X, 0, 0, Z)\";\n" +
            "end TINY;\n";

        /// <summary>
        /// Load takes a path, so the text goes through a temporary file; the finally block deletes
        /// it whether Load returns or throws.
        /// </summary>
        private static BSDLData LoadText(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);

            try
            {
                return new BSDLFile().Load(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LoadReadsEntityInstructionsIdcodeAndPorts()
        {
            BSDLData data = LoadText(Tiny);

            Assert.Equal("TINY", data.DeviceName);
            Assert.Equal("DIP8", data.PackageName);
            Assert.Equal(4, data.InstructionRegisterLength);
            // The IDCODE_REGISTER pieces XXXX, 0000000000000001, 00000001001 and 1 join to 32
            // bits. Reading X as 0 gives 0x00001013, and clearing the four X bits from the mask
            // gives 0x0FFFFFFF.
            Assert.Equal(0x00001013u, data.DeviceIDCode);
            Assert.Equal(0x0FFFFFFFu, data.DeviceIDMask);
            Assert.Equal(3, data.InstructionCount);
            Assert.Equal(new byte[] { 0x01 }, data.GetInstructionData("IDCODE").InstructionCode);
            // INSTRUCTION_CAPTURE xx01 marks only the two low bits as significant, so the mask is
            // binary 0011, or 0x03.
            Assert.Equal(new byte[] { 0x03 }, data.InstructionCaptureMask);
            // TDI, TMS, TCK, TDO and the vector IO make five ports; IO(0 to 1) gives LastIndex 1.
            Assert.Equal(5, data.PortCount);
            PortData io = data.GetPortData("IO");
            Assert.Equal(PortType.InOut, io.PortType);
            Assert.True(io.IsVector);
            Assert.Equal(1, io.LastIndex);
            // The first number of TAP_SCAN_CLOCK.
            Assert.Equal(10.0e6, data.MaxTCKFrequency);
        }

        [Fact]
        public void LoadTakesTheFirstOfSeveralOpcodes()
        {
            // Gives IDCODE two codes, checking that 0001, not 0101, becomes its code.
            BSDLData data = LoadText(Tiny.Replace("IDCODE (0001)", "IDCODE (0001, 0101)"));

            Assert.Equal(new byte[] { 0x01 }, data.GetInstructionData("IDCODE").InstructionCode);
        }

        [Fact]
        public void LoadOfATruncatedFileThrowsInsteadOfLooping()
        {
            // The text stops just before the last boundary cell, so the BOUNDARY_REGISTER string
            // and the end of the entity are missing. The loader must end with a BSDLException
            // rather than keep reading.
            string truncated = Tiny.Substring(0, Tiny.IndexOf("\"0 (BC_1"));
            Assert.Throws<BSDLException>(() => LoadText(truncated));
        }
    }
}
