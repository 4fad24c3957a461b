/*
 * Reads an Intel HEX text file into a flat byte image and derives facts from it, and writes a byte
 * image back out as Intel HEX. DecodeIntelHex first checks each line's checksum and collects data
 * records as text pairs of full address and data bytes. It then lays those pairs into HexBuffer,
 * which is pre-filled with 0xFF, computes the code size and reads name and version words at fixed
 * offsets from the tag address. All results land in the public DecodeHexInfo field, which callers
 * read after the call returns. ByteArray2Hex and IntelHexRecord form the write path, and
 * ByteArrayToString supplies the hex text for both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace TuningCompareTool
{
    class Hex_Processor
    {
        /// <summary>
        /// Byte offsets added to TagAddress: 6 and 7 give the McuName low and high byte, 24 to 27
        /// give CodeVersion for most images, and 50 to 53 are used instead when McuName is 0x2315
        /// or 0x2312.
        /// </summary>
        private const int _MCU_KERNEL_ADDRESS_LOW_BYTE_ = 6;
        private const int _MCU_KERNEL_ADDRESS_HIGH_BYTE_ = 7;
        private const int _CODE_VERSION_ADDRESS_BYTE_1_ = 24;
        private const int _CODE_VERSION_ADDRESS_BYTE_2_ = 25;
        private const int _CODE_VERSION_ADDRESS_BYTE_3_ = 26;
        private const int _CODE_VERSION_ADDRESS_BYTE_4_ = 27;
        private const int _CODE_VERSION_ADDRESS_BYTE_ILI2315_1_ = 50;
        private const int _CODE_VERSION_ADDRESS_BYTE_ILI2315_2_ = 51;
        private const int _CODE_VERSION_ADDRESS_BYTE_ILI2315_3_ = 52;
        private const int _CODE_VERSION_ADDRESS_BYTE_ILI2315_4_ = 53;

        /// <summary>
        /// Largest data count per record that ByteArray2Hex writes; the reader accepts whatever
        /// count a line declares.
        /// </summary>
        private const int _IHEX_MAX_DATA_LEN_ = 16;

        /// <summary>
        /// A struct, so DecodeHexInfo's members are written in place through the field; copying
        /// DecodeHexInfo elsewhere copies the numbers but shares the same HexBuffer list.
        /// </summary>
        public struct HexInfo
        {
            public Int32 CodeSize;
            /// <summary>
            /// Plain sum of every data-record byte as listed in the file, so a byte listed twice
            /// counts twice; it is kept as a full Int64, not cut to 8 or 16 bits.
            /// </summary>
            public Int64 CodeCheckSum;
            /// <summary>
            /// Taken from the data of a type 0xAD record, read as a big-endian number; it stays 0
            /// when no such record appears.
            /// </summary>
            public Int32 TuningAdd;
            /// <summary>
            /// Built from a type 0xAC record with the first byte most significant; when it is 0,
            /// name and version are read from the bottom of HexBuffer.
            /// </summary>
            public Int32 TagAddress;
            public UInt32 McuName;
            public UInt32 CodeVersion;
            /// <summary>
            /// Index 0 is address 0, not StartAddress; addresses no record covers stay 0xFF.
            /// </summary>
            public List<Byte> HexBuffer;
            /// <summary>
            /// Lowest data-record address; stays int.MaxValue when the file has no type 00 record.
            /// </summary>
            public Int32 StartAddress; //lack this information
        }

        public HexInfo DecodeHexInfo = new HexInfo();

        /// <summary>
        /// Returns false on an empty path, a missing file, a bad line checksum or a malformed
        /// mapping entry. It also returns false when a byte is written twice. Non-hex characters
        /// make Byte.Parse throw instead; the file is read whole first, so it is closed by then.
        /// CodeCheckSum, TuningAdd and TagAddress are reset with StartAddress and CodeSize, so
        /// nothing carries over from an earlier call on the same instance.
        /// </summary>
        public Boolean DecodeIntelHex(String strHexPath)
        {
            Boolean boIsDecodeSuccess = true;
            // Exclusive end address of the highest data record; becomes the length of HexBuffer.
            Int32 inHexAddress = 0;
            String strRowHexCode = "";
            // Gets one entry per data record: eight hex digits of full address, a comma, the data
            // bytes as hex, then a semicolon; the second pass below parses it back.
            String strHexMappingString = "";
            Byte inGetDataNumber = 0x00;
            Byte[] bHexMemAddress = new Byte[2];
            // Upper 16 address bits from the latest type 04 record; it starts as two zero bytes,
            // so data records before any 04 record fall in the first 64 KB.
            Byte[] bHexAddress = new Byte[2];
            Byte bRecordType = 0x00;
            Byte[] bSaveMemory = new Byte[0x01];
            Int64 bCheckSumTemp = 0L;
            Int32 inStringMappingCount = 0x00;

            // int.MaxValue lets the first Math.Min take the first data record's address.
            DecodeHexInfo.StartAddress = int.MaxValue;
            DecodeHexInfo.CodeSize = 0;
            DecodeHexInfo.CodeCheckSum = 0;
            DecodeHexInfo.TuningAdd = 0;
            DecodeHexInfo.TagAddress = 0;

            if (strHexPath == "")
            {
                boIsDecodeSuccess = false;
                return boIsDecodeSuccess;
            }

            if (!File.Exists(strHexPath))
            {
                boIsDecodeSuccess = false;
                return boIsDecodeSuccess;
            }

            StringReader spr = new StringReader(File.ReadAllText(strHexPath));//讀取指定檔名的档案
            while (spr.Peek() >= 0)//当资料未读取到档案最后一行时
            {
                bCheckSumTemp = 0;

                strRowHexCode = spr.ReadLine();
                // Lines of seven or fewer characters, blank ones included, are skipped without
                // error.
                if (strRowHexCode.Length > 0x07)
                {
                    // Adds every hex pair after the colon, checksum included, so a valid record's
                    // sum ends in 00. Example: ":00000001FF" gives 0x00+0x00+0x00+0x01+0xFF =
                    // 0x100, low byte 0.
                    for (Int32 i = 0; i < (strRowHexCode.Length - 0x01) / 0x02; i++)
                    {
                        bCheckSumTemp = bCheckSumTemp + Byte.Parse(strRowHexCode.Substring(0x01 + i * 0x02, 0x02), System.Globalization.NumberStyles.HexNumber);
                    }

                    if ((bCheckSumTemp & 0x0FF) != 0)
                    {
                        spr.Close();
                        boIsDecodeSuccess = false;
                        return boIsDecodeSuccess;
                    }

                    // 取得每行16进制码的前6个16进位码，这6个码代表著此行16进位码的资讯。
                    inGetDataNumber = Byte.Parse(strRowHexCode.Substring(0x01, 0x02), System.Globalization.NumberStyles.HexNumber);
                    // Offset inside the current 64 KB segment, high byte first.
                    bHexMemAddress[0x00] = Byte.Parse(strRowHexCode.Substring(3, 0x02), System.Globalization.NumberStyles.HexNumber);
                    bHexMemAddress[0x01] = Byte.Parse(strRowHexCode.Substring(5, 0x02), System.Globalization.NumberStyles.HexNumber);
                    bRecordType = Byte.Parse(strRowHexCode.Substring(7, 0x02), System.Globalization.NumberStyles.HexNumber);

                    // 先将bSaveMemory的长度设定为此行16进位码的实际数据数。
                    bSaveMemory = new Byte[inGetDataNumber];

                    // 将每行16进位码中的实际数据转存于bSaveMemory中，不转存为字串是因为避免之后在DataGridView中做资料的转换。
                    for (Int32 i = 0x00; i < inGetDataNumber; i++)
                    {
                        // Data starts at character 9; a count larger than the line holds makes
                        // Substring throw ArgumentOutOfRangeException.
                        bSaveMemory[i] = Byte.Parse(strRowHexCode.Substring(9 + i * 0x02, 0x02),
                                                                        System.Globalization.NumberStyles.HexNumber);
                    }

                    // 资料类型为00时，代表此行资料，类型为04时，代表下一行的资料位址
                    if (bRecordType == 0x00)
                    {
                        // Full address is segment << 16 plus offset. Example: segment 0x0001 with
                        // offset 0x2000 gives 0x12000.
                        DecodeHexInfo.StartAddress = Math.Min(DecodeHexInfo.StartAddress, ((Convert.ToInt32(ByteArrayToString(bHexAddress), 16) << 0x010)
                                 + Convert.ToInt32(ByteArrayToString(bHexMemAddress), 16)));

                        // The same full address as eight hex digits, e.g. "00012000", which the
                        // second pass turns back into a number with base 16.
                        strHexMappingString += ByteArrayToString(bHexAddress) + ByteArrayToString(bHexMemAddress) + ",";
                        strHexMappingString += ByteArrayToString(bSaveMemory) + ";";

                        inStringMappingCount++;
                        // Keeps the highest end address: offset 0x12000 with 16 data bytes needs a
                        // buffer of 0x12010 bytes.
                        if (Convert.ToInt32(ByteArrayToString(bHexAddress) + ByteArrayToString(bHexMemAddress), 16) + inGetDataNumber > inHexAddress)
                        {
                            inHexAddress = Convert.ToInt32(ByteArrayToString(bHexAddress) + ByteArrayToString(bHexMemAddress), 16) + inGetDataNumber; //决定要配置的宣告陈列大小
                        }
                        for (Int32 i = 0; i < inGetDataNumber; i++)
                        {
                            DecodeHexInfo.CodeCheckSum += bSaveMemory[i];
                        }
                    }

                    if (bRecordType == 0x04)
                    {
                        // Only the first two data bytes are copied; a standard type 04 record
                        // carries exactly two, the upper address bits.
                        bHexAddress = new Byte[bSaveMemory.Length];
                        for (Int32 i = 0; i < 0x02; i++)
                        {
                            bHexAddress[i] = Byte.Parse(strRowHexCode.Substring(9 + i * 0x02, 0x02), System.Globalization.NumberStyles.HexNumber);
                        }
                    }

                    if (bRecordType == 0xAD) //可调参数起始位置
                    {
                        // Data bytes are joined as hex and parsed base 16, so bytes E0 00 give
                        // 0xE000.
                        DecodeHexInfo.TuningAdd = Convert.ToInt32(ByteArrayToString(bSaveMemory), 16);
                    }

                    if (bRecordType == 0xAC)
                    {
                        //此典型作法应该是直接给定3个Byte的bSaveMemory，再用转换Function，将其转换成Int32
                        for (Int32 i = 0; i < bSaveMemory.Length; i++)
                        {
                            // Each byte is shifted by 8 times its distance from the last byte:
                            // bytes 01 23 45 give 0x012345. The |= builds on the zero set at the
                            // start of the call.
                            DecodeHexInfo.TagAddress |= bSaveMemory[i] << (0x008 * (bSaveMemory.Length - i - 0x01));
                        }
                    }
                }
            }

            spr.Close();

            // A new list each call; a list taken from an earlier call is left as it was.
            DecodeHexInfo.HexBuffer = new List<byte>();

            //initial all data to 0xFF
            for (int i = 0; i < inHexAddress; i++)
            {
                // 0xFF marks an unwritten byte; both the overlap check and the code-size scan
                // below depend on it.
                DecodeHexInfo.HexBuffer.Add(0xFF);
            }


            String[,] strHexMapping = new String[inStringMappingCount, 2];
            // The final ';' leaves an empty last piece, which the loop skips.
            String[] strTemp = Regex.Split(strHexMappingString, ";");

            Int32 j = 0;
            foreach (String s in strTemp)
            {
                if (s != "")
                {
                    // Greedy groups split at the last comma; each entry has exactly one comma,
                    // before the data.
                    Match m = Regex.Match(s, "(.*),(.*)");
                    if (m.Success)
                    {
                        strHexMapping[j, 0] = m.Groups[0x01].ToString();
                        strHexMapping[j, 0x01] = m.Groups[0x02].ToString();
                        j++;
                    }
                    else
                    {
                        // A piece that does not match clears the success flag, but decoding goes
                        // on.
                        boIsDecodeSuccess = false;
                    }
                }
            }

            if (inStringMappingCount > DecodeHexInfo.HexBuffer.Count)
            {
                boIsDecodeSuccess = false;
                return boIsDecodeSuccess;
            }

            for (Int32 i = 0x00; i < inStringMappingCount; i++)
            {
                // Every two hex digits of the data text are one byte, stored at the record's
                // address plus k.
                for (Int32 k = 0x00; k < strHexMapping[i, 0x01].Length / 0x02; k++)
                {
                    // A byte that is already not 0xFF was written before. On such an overlap the
                    // rest of this record is skipped, while later records are still laid in; a
                    // byte first written as 0xFF does not trip the check.
                    if (DecodeHexInfo.HexBuffer[Convert.ToInt32(strHexMapping[i, 0x00], 16) + k] != 0xFF)
                    {
                        boIsDecodeSuccess = false;
                        break;
                    }
                    DecodeHexInfo.HexBuffer[(Convert.ToInt32(strHexMapping[i, 0x00], 16) + k)]
                       = (Byte)Convert.ToInt32(strHexMapping[i, 0x01].Substring(k * 0x002, 0x002), 16);
                }
            }

            //for QL, meta code will before tuning address area, when tuning address is 0xE000, we can't get correct code size
            if (DecodeHexInfo.TuningAdd == 0)
            {
                // Without a tuning address the size is the whole buffer, trailing 0xFF bytes
                // included.
                DecodeHexInfo.CodeSize = DecodeHexInfo.HexBuffer.Count;
            }
            else
            {
                // The last non-0xFF byte below TuningAdd sets the end. Example: TuningAdd 0xE000
                // and the last written byte at 0x3FFF give 0x4000 before StartAddress is
                // subtracted.
                for (int i = 0; i < DecodeHexInfo.HexBuffer.Count; i++)
                {
                    if (i >= DecodeHexInfo.TuningAdd)
                    {
                        break;
                    }
                    if (DecodeHexInfo.HexBuffer[i] != 0xFF)
                    {
                        DecodeHexInfo.CodeSize = i + 1;
                    }
                }
            }

            // Turns the end address into a length from the first data address: an end of 0x4000
            // and a start of 0x1000 give 0x3000.
            DecodeHexInfo.CodeSize -= DecodeHexInfo.StartAddress;

            // Little-endian 16-bit word at TagAddress+6; an index past the end of HexBuffer throws
            // ArgumentOutOfRangeException.
            DecodeHexInfo.McuName = Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _MCU_KERNEL_ADDRESS_LOW_BYTE_]) | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _MCU_KERNEL_ADDRESS_HIGH_BYTE_]) << 8);

            if (DecodeHexInfo.McuName == /*ILI2315_ADDRESS*/0x2315 ||
                DecodeHexInfo.McuName == /*ILI2312_ADDRESS*/0x2312)
            {
                // Four bytes, with the lowest address as the least significant byte.
                DecodeHexInfo.CodeVersion = (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_ILI2315_1_]))
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_ILI2315_2_]) << 8)
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_ILI2315_3_]) << 16)
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_ILI2315_4_]) << 24);
            }
            else
            {
                DecodeHexInfo.CodeVersion = (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_1_]))
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_2_]) << 8)
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_3_]) << 16)
                                                       | (Convert.ToUInt32(DecodeHexInfo.HexBuffer[DecodeHexInfo.TagAddress + _CODE_VERSION_ADDRESS_BYTE_4_]) << 24);
            }
            // Can be false for an overlap or a bad entry even though DecodeHexInfo has been
            // filled.
            return boIsDecodeSuccess;
        }

        /// <summary>
        /// Two uppercase hex digits per byte in collection order, e.g. {0x0A, 0xFF} gives "0AFF";
        /// null or empty input gives an empty string.
        /// </summary>
        public static String ByteArrayToString(ICollection<Byte> input)
        {
            String strByteArray = String.Empty;
            if (input != null && input.Count > 0)
            {
                foreach (Byte bTemp in input)
                {
                    strByteArray += bTemp.ToString("X2");
                }
            }
            return strByteArray;
        }

        /// <summary>
        /// Writes HexArray as Intel HEX with HexArray[0] at address 0: a type 04 record wherever
        /// the upper 16 address bits change, type 00 records of up to 16 bytes and the type 01 end
        /// record, each line CRLF-terminated. Every byte is written, 0xFF included, so
        /// DecodeIntelHex reads back the same bytes.
        /// </summary>
        public void ByteArray2Hex(Byte[] HexArray, String FilePath)
        {
            // -1 is never equal to inHexAddress >> 16, so the first pass writes a type 04 record.
            Int32 inUpperAddress = -1;
            Byte[] bSaveMemory;

            // false overwrites an existing file rather than appending to it.
            StreamWriter spw = new StreamWriter(FilePath, false);
            for (Int32 inHexAddress = 0x00; inHexAddress < HexArray.Length; inHexAddress += _IHEX_MAX_DATA_LEN_)
            {
                // Records start on 16-byte boundaries, so none crosses a 64 KB boundary.
                if ((inHexAddress >> 0x010) != inUpperAddress)
                {
                    inUpperAddress = inHexAddress >> 0x010;
                    // Upper address bits, high byte first: address 0x12340 gives data 00 01.
                    spw.Write(IntelHexRecord(0x04, 0x0000, new Byte[] { (Byte)(inUpperAddress >> 0x08), (Byte)inUpperAddress }) + "\r\n");
                }

                // The last record holds what is left when the length is not a multiple of 16.
                bSaveMemory = new Byte[Math.Min(_IHEX_MAX_DATA_LEN_, HexArray.Length - inHexAddress)];
                Array.Copy(HexArray, inHexAddress, bSaveMemory, 0x00, bSaveMemory.Length);
                // Only the low 16 bits go into the record; the 04 record written above supplies
                // the rest.
                spw.Write(IntelHexRecord(0x00, inHexAddress & 0xFFFF, bSaveMemory) + "\r\n");
            }
            spw.Write(IntelHexRecord(0x01, 0x0000, new Byte[0x00]) + "\r\n");
            spw.Close();
        }

        /// <summary>
        /// One record line: colon, count, 16-bit offset, type, data and checksum, two hex digits a
        /// byte. The checksum makes all bytes after the colon sum to 0 modulo 256, the check
        /// DecodeIntelHex does. Example: type 01 with no data gives ":00000001FF".
        /// </summary>
        private static String IntelHexRecord(Byte bRecordType, Int32 inOffset, Byte[] bSaveMemory)
        {
            // Count, two offset bytes, type and checksum add five bytes to the data.
            Byte[] bRecord = new Byte[bSaveMemory.Length + 0x05];
            Int32 inCheckSum = 0x00;

            bRecord[0x00] = (Byte)bSaveMemory.Length;
            bRecord[0x01] = (Byte)(inOffset >> 0x08);
            bRecord[0x02] = (Byte)inOffset;
            bRecord[0x03] = bRecordType;
            Array.Copy(bSaveMemory, 0x00, bRecord, 0x04, bSaveMemory.Length);
            for (Int32 i = 0x00; i < bRecord.Length - 0x01; i++)
            {
                inCheckSum += bRecord[i];
            }
            // Two's complement of the low byte: a sum of 0x101 gives 0x100 - 0x01 = 0xFF. A sum
            // ending in 00 gives 0x100, which the byte cast turns into 0.
            bRecord[bRecord.Length - 0x01] = (Byte)(0x100 - (inCheckSum & 0xFF));

            return ":" + ByteArrayToString(bRecord);
        }

    }
}
