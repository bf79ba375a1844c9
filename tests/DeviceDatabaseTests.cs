/*
 * Tests the JTAG device database. A vendor, family and device tree is built, saved, reloaded and
 * compared by text dump. IDCODE lookup is checked with and without a mask and after a node is
 * removed.
 */
using System.IO;
using System.Text;
using DeviceDatabase;
using Xunit;

namespace HardwareTool.Tests
{
    public class DeviceDatabaseTests
    {
        /// <summary>
        /// Renders the tree one line per node, indented by level. Each device line shows its name,
        /// the vendor/family/device fields, IR length, and IDCODE and mask as eight hex digits, so
        /// two databases compare as strings.
        /// </summary>
        private static string Dump(JTAGDeviceDatabase db)
        {
            StringBuilder sb = new StringBuilder();
            foreach (JTAGTreeNode vendor in db.GetTreeNodes())
            {
                sb.Append(vendor.Text).Append('\n');
                foreach (JTAGTreeNode family in vendor.Nodes)
                {
                    sb.Append(' ').Append(family.Text).Append('\n');
                    foreach (JTAGTreeNode device in family.Nodes)
                    {
                        JTAGDeviceData d = device.DeviceData;
                        sb.AppendFormat("  {0} {1}/{2}/{3} {4} {5:X8} {6:X8}\n", device.Text,
                            d.VendorName, d.DeviceFamily, d.DeviceName, d.InstructionRegisterLength, d.DeviceIDCode, d.DeviceIDMask);
                    }
                }
            }
            return sb.ToString();
        }

        [Fact]
        public void SaveThenLoadKeepsTree()
        {
            // A random name in the temp folder; the finally block deletes the file whether the
            // assertions pass or not.
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                JTAGDeviceDatabase db = new JTAGDeviceDatabase(fileName);
                JTAGTreeNode family = db.AddNewRootNode("Xilinx").AddNewNode("XC9500");
                JTAGDeviceData first = family.AddNewNode("XC9572XL").DeviceData;
                first.InstructionRegisterLength = 8;
                first.DeviceIDCode = 0x09604093;
                first.DeviceIDMask = 0x0FFFFFFF;
                family.AddNewNode("XC95144XL").DeviceData.DeviceIDCode = 0x09608093;
                // A node added and removed before Save must not appear in either dump.
                family.AddNewNode("gone").Remove();
                // The family is renamed after its devices exist; the expected line shows
                // DeviceFamily reporting the new name XC9500XL.
                family.Text = "XC9500XL";
                db.AddNewRootNode("Atmel").AddNewNode("AVR");
                db.Save();

                JTAGDeviceDatabase loaded = new JTAGDeviceDatabase(fileName);

                // Checks one device line of the in-memory database; the next assertion then
                // requires the reloaded dump to match it exactly.
                Assert.Contains("XC9572XL Xilinx/XC9500XL/XC9572XL 8 09604093 0FFFFFFF", Dump(db));
                Assert.Equal(Dump(db), Dump(loaded));
                // The second device has only an IDCODE set, and lookup still finds it after
                // reload.
                Assert.Equal("XC95144XL", loaded[0x09608093].DeviceName);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void LookupHonoursMaskAndReturnsNullForUnknown()
        {
            JTAGDeviceDatabase db = new JTAGDeviceDatabase(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            JTAGTreeNode family = db.AddNewRootNode("Xilinx").AddNewNode("XC9500XL");
            JTAGDeviceData masked = family.AddNewNode("XC9572XL").DeviceData;
            masked.DeviceIDCode = 0x09604093;
            masked.DeviceIDMask = 0x0FFFFFFF;
            JTAGDeviceData exact = family.AddNewNode("XC95144XL").DeviceData;
            exact.DeviceIDCode = 0x09608093;
            JTAGTreeNode removed = family.AddNewNode("XC95288XL");
            removed.DeviceData.DeviceIDCode = 0x09616093;
            removed.Remove();

            // 0x59604093 differs from 0x09604093 only in the top four bits, which the mask
            // 0x0FFFFFFF clears, so it matches.
            Assert.Same(masked, db[0x59604093]);
            Assert.Same(exact, db[0x09608093]);
            // The same top-nibble change on the device with no mask set finds nothing, so that
            // lookup compares all 32 bits.
            Assert.Null(db[0x59608093]);
            // A removed node's IDCODE is no longer found.
            Assert.Null(db[0x09616093]);
            Assert.Null(db[0x12345678]);
        }
    }
}
