/*
 * Tests the Intel HEX reader and writer of Hex_Processor and the TPL reader of TuningCompareTool.
 * Each input is written to a temporary file, which Dispose deletes after the test. Record builds
 * HEX lines by hand, so the reader is checked without relying on the writer. The round-trip test
 * then checks the writer's output against that reader. TPL input is encoded in the test before
 * TPL_Processor decodes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TuningCompareTool;
using Xunit;

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// The Intel HEX reader and writer and the second TPL reader of TuningCompareTool.
    /// </summary>
    public class TuningCompareToolTests : IDisposable
    {
        /// <summary>
        /// Every path from GetTempFileName is added here, so Dispose removes it once the test
        /// instance is done.
        /// </summary>
        private readonly List<String> TempFiles = new List<String>();

        public void Dispose()
        {
            foreach (String strPath in TempFiles)
            {
                // File.Delete does not throw for a path that no longer exists.
                File.Delete(strPath);
            }
        }

        /// <summary>
        /// The encoding matters to the readers: ASCII is used for HEX files and UTF-16
        /// (Encoding.Unicode) for TPL.
        /// </summary>
        private String WriteTemp(String strText, Encoding encoding)
        {
            String strPath = Path.GetTempFileName();
            TempFiles.Add(strPath);
            File.WriteAllText(strPath, strText, encoding);
            return strPath;
        }

        /// <summary>
        /// One Intel HEX line with its checksum, built here so the reader is checked on its own.
        /// </summary>
        private static String Record(Byte bType, Int32 inOffset, params Byte[] bData)
        {
            // The record layout is length, address high byte, address low byte, type, then the
            // data bytes.
            Byte[] bRecord = new Byte[] { (Byte)bData.Length, (Byte)(inOffset >> 8), (Byte)inOffset, bType }.Concat(bData).ToArray();
            Int32 inSum = bRecord.Sum(b => b);
            // The checksum is the low byte of the negated sum. For example, Record(0x04, 0, 0x00,
            // 0x01) has bytes 02 00 00 04 00 01, which sum to 7, and -7 & 0xFF = 0xF9, giving
            // :020000040001F9.
            return ":" + BitConverter.ToString(bRecord).Replace("-", "") + ((-inSum) & 0xFF).ToString("X2");
        }

        private String HexFile(params String[] strLines)
        {
            // Lines are joined with CRLF, and the file ends with a CRLF after the end-of-file
            // record.
            return WriteTemp(String.Join("\r\n", strLines) + "\r\n", Encoding.ASCII);
        }

        #region Hex_Processor.DecodeIntelHex

        [Fact]
        public void DecodeIntelHex_ReadsImageAndTagInformation()
        {
            Byte[] bTag = new Byte[16];
            bTag[6] = 0x34;                     // McuName 0x1234 at TagAddress 0x10 + 6 / 7
            bTag[7] = 0x12;
            Byte[] bVersion = new Byte[16];
            bVersion[8] = 0x01;                 // CodeVersion at TagAddress + 24..27 = 0x28..0x2B
            bVersion[9] = 0x02;
            bVersion[10] = 0x03;
            bVersion[11] = 0x04;
            // The 0xAD and 0xAC records carry TuningAdd and TagAddress in two data bytes, high
            // byte first. They add nothing to the image, which is why bytes 0 to 0x0F stay 0xFF
            // below.
            String strPath = HexFile(
                Record(0xAD, 0, 0x00, 0x40),    // TuningAdd 0x40
                Record(0xAC, 0, 0x00, 0x10),    // TagAddress 0x10
                Record(0x00, 0x10, bTag),
                Record(0x00, 0x20, bVersion),
                Record(0x00, 0x40, 0xAA, 0xBB),
                ":00000001FF");
            Hex_Processor hex = new Hex_Processor();

            Assert.True(hex.DecodeIntelHex(strPath));
            // A reload on the same reader gives the same results.
            Assert.True(hex.DecodeIntelHex(strPath));

            Hex_Processor.HexInfo info = hex.DecodeHexInfo;
            // The count is 0x42 because the last data byte sits at 0x41.
            Assert.Equal(0x42, info.HexBuffer.Count);
            Assert.All(info.HexBuffer.Take(0x10), b => Assert.Equal(0xFF, b));
            Assert.Equal(bTag.Concat(bVersion), info.HexBuffer.Skip(0x10).Take(0x20));
            Assert.Equal(0x10, info.StartAddress);
            Assert.Equal(0x20, info.CodeSize);          // last used byte below TuningAdd is 0x2F, minus StartAddress
            // The expected sum is 0x34+0x12+1+2+3+4+0xAA+0xBB = 0x1B5. The 0xFF filler below 0x10
            // is not counted.
            Assert.Equal(0x34 + 0x12 + 1 + 2 + 3 + 4 + 0xAA + 0xBB, info.CodeCheckSum);
            Assert.Equal(0x40, info.TuningAdd);
            Assert.Equal(0x10, info.TagAddress);
            // McuName is read low byte first from tag bytes 6 and 7, and CodeVersion from bytes
            // 0x28 to 0x2B in the same order.
            Assert.Equal(0x1234u, info.McuName);
            Assert.Equal(0x04030201u, info.CodeVersion);
        }

        [Fact]
        public void DecodeIntelHex_RefusesABadChecksumAndOverlappingRecords()
        {
            // Thirty-two zero bytes sum to 0x20, so the correct checksum is E0. Replacing it with
            // 00 makes the first file fail.
            String strGood = Record(0x00, 0, new Byte[32]);
            Assert.False(new Hex_Processor().DecodeIntelHex(HexFile(strGood.Substring(0, strGood.Length - 2) + "00", ":00000001FF")));
            // A record at 0x08 rewrites bytes the 32-byte record at 0 already holds, and that
            // overlap is refused.
            Assert.False(new Hex_Processor().DecodeIntelHex(HexFile(strGood, Record(0x00, 0x08, 0x01, 0x02), ":00000001FF")));
        }

        #endregion

        #region Hex_Processor.ByteArray2Hex

        [Fact]
        public void ByteArray2Hex_DecodesBackToSameBytes()
        {
            // Crosses the 64 KB boundary (a type 04 record) and ends in a short record.
            Byte[] bImage = new Byte[0x10025];
            // The fixed seed keeps the image the same on every run. The image is 0x10000 bytes
            // plus 0x25 more past the boundary.
            new Random(7).NextBytes(bImage);
            String strPath = Path.GetTempFileName();
            TempFiles.Add(strPath);

            new Hex_Processor().ByteArray2Hex(bImage, strPath);
            Hex_Processor hex = new Hex_Processor();

            Assert.True(hex.DecodeIntelHex(strPath));
            // The decoded buffer equals the image exactly, so the writer adds no padding.
            Assert.Equal(bImage, hex.DecodeHexInfo.HexBuffer);
            String[] strLines = File.ReadAllLines(strPath);
            // The upper address 0x0001 starts the bytes beyond 64 KB.
            Assert.Contains(Record(0x04, 0, 0x00, 0x01), strLines);
            Assert.Equal(":00000001FF", strLines.Last());
        }

        #endregion

        #region TPL_Processor.DecodeTPL

        [Fact]
        public void DecodeTPL_ReadsGroupsAndParameters()
        {
            // Value appears twice, once in hex and once in decimal. The hint holds a literal
            // backslash-n, which the reader turns into CRLF.
            String[] strXml =
            {
                "<TPL>",
                "<Catagory>IXBENIX2326</Catagory>",
                "<ID>3</ID><TypeName>ADC</TypeName><ParameterLen>8</ParameterLen><StartAddr>0x1A0</StartAddr>",
                "<Para><Name>MC_GAIN_RF</Name><Format>0</Format><Len>1</Len><Offset>2</Offset><ShowType>0</ShowType>"
                    + "<Max>0x1F</Max><Min>1</Min><Hide>1</Hide><Value>0x10</Value><Value>4</Value><Hint>\u589E\u76CA\\nRF</Hint><ShowUI>1</ShowUI></Para>",
                "</TPL>",
            };
            // Each character's low byte, and a non-zero high byte, XOR 0x13; line breaks stay plain.
            String strEncoded = String.Join("\r\n", strXml.Select(s => new String(s.Select(c =>
                (Char)((c & 0xFF ^ 0x13) | ((c & 0xFF00) == 0 ? 0 : (c & 0xFF00) ^ 0x1300))).ToArray())));
            TPL_Processor tpl = new TPL_Processor();

            // For example, U+589E encodes as 0x4B8D: its low byte 0x9E^0x13 gives 0x8D and its
            // high byte 0x58^0x13 gives 0x4B.
            Assert.True(tpl.DecodeTPL(WriteTemp(strEncoded, Encoding.Unicode)));

            TPL_Processor.XML_DATA xml = Assert.Single(tpl.XMLContent);
            Assert.Equal(3, xml.inID);
            Assert.Equal("ADC", xml.strTypeName);
            Assert.Equal(8, xml.inParaLen);
            Assert.Equal(0x1A0, xml.inStartAddr);
            TPL_Processor.TuningParameter para = Assert.Single(xml.lsTuningVar);
            Assert.Equal("MC_GAIN_RF", para.strName);
            Assert.Equal(2, para.inOffset);
            Assert.Equal(0x1F, para.inMax);
            Assert.Equal(1, para.inMin);
            // Both values come back as boxed Int32, with 0x10 read as 16.
            Assert.Equal(new Object[] { 0x10, 4 }, para.alValue.ToArray());
            Assert.Equal("\u589E\u76CA\r\nRF", para.strHint);
        }

        #endregion
    }
}
