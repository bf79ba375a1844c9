/*
 * Checks the Intel HEX loader on small files written to temporary paths: a valid file whose
 * records are merged into contiguous blocks, and invalid files that must raise HEXFileException.
 */
using System.Collections.Generic;
using System.IO;

using Utils.HEXFile;
using Xunit;

namespace HardwareTool.Tests
{
    public class HexFileTests
    {
        private static string WriteTemp(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LoadMergesContiguousRecordsUnderTheExtendedAddress()
        {
            // The type 04 record sets the upper address to 0x0800. The four bytes at offset 0 and
            // the two at offset 4 are contiguous and merge into one record, while the byte at 0x10
            // follows a gap and starts a second one.
            string path = WriteTemp(":020000040800F2\n:04000000DEADBEEFC4\n:02000400AABB95\n:0100100011DE\n:00000001FF\n");
            List<HEXRecord> records = HEXFile.Load(path);
            File.Delete(path);

            Assert.Equal(2, records.Count);
            Assert.Equal(0x08000000u, records[0].startAddress);
            byte[] data = new byte[records[0].dataSize];
            records[0].CopyTo(0, data, 0, data.Length);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0xAA, 0xBB }, data);
            Assert.Equal(0x08000010u, records[1].startAddress);
            Assert.Equal(0x11, records[1][0]);
        }

        [Theory]
        [InlineData(":04000000DEADBEEFC5\n:00000001FF\n")] // bad checksum
        [InlineData(":04000000DEADBEEFC4\n")]              // no end-of-file record
        public void LoadRejectsAnInvalidFile(string text)
        {
            string path = WriteTemp(text);
            Assert.Throws<HEXFileException>(() => HEXFile.Load(path));
            File.Delete(path);
        }
    }
}
