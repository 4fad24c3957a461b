/*
 * Decodes an Intel HEX file with Hex_Processor, prints fields of its DecodeHexInfo, and writes
 * HexBuffer back out through ByteArray2Hex. When a third argument is given, it also decodes that
 * template with TPL_Processor and prints one value for each parameter. Exit code 0 means success,
 * 1 a decode failure and 2 a wrong argument count.
 */
using System;
using TuningCompareTool;

namespace HexDump
{
    /// <summary>
    /// HexDump in.hex out.hex [template.tpl]: decodes in.hex with DecodeIntelHex, prints DecodeHexInfo
    /// and writes the byte image back to out.hex with ByteArray2Hex. A template, when given, is decoded
    /// with TPL_Processor.DecodeTPL and each parameter is printed as Group/NAME = alValue[0].
    /// </summary>
    class Program
    {
        static Int32 Main(String[] args)
        {
            // Only two or three arguments are accepted; any other count prints the usage line and
            // returns 2 before any file is read.
            if (args.Length != 2 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: HexDump in.hex out.hex [template.tpl]");
                return 2;
            }

            Hex_Processor hex = new Hex_Processor();
            if (!hex.DecodeIntelHex(args[0]))
            {
                Console.Error.WriteLine("cannot decode " + args[0]);
                return 1;
            }

            Console.WriteLine("Image size : 0x{0:X}", hex.DecodeHexInfo.HexBuffer.Count);
            Console.WriteLine("Code size  : 0x{0:X}", hex.DecodeHexInfo.CodeSize);
            Console.WriteLine("Checksum   : 0x{0:X}", hex.DecodeHexInfo.CodeCheckSum);
            Console.WriteLine("Tuning addr: 0x{0:X}", hex.DecodeHexInfo.TuningAdd);
            Console.WriteLine("Tag addr   : 0x{0:X}", hex.DecodeHexInfo.TagAddress);
            Console.WriteLine("MCU name   : 0x{0:X4}", hex.DecodeHexInfo.McuName);
            Console.WriteLine("Version    : 0x{0:X8}", hex.DecodeHexInfo.CodeVersion);

            // out.hex is written before the template is decoded, so a template that fails to
            // decode still leaves out.hex written, yet returns 1.
            hex.ByteArray2Hex(hex.DecodeHexInfo.HexBuffer.ToArray(), args[1]);
            Console.WriteLine("Wrote " + args[1]);
            if (args.Length == 2)
            {
                return 0;
            }

            TPL_Processor tpl = new TPL_Processor();
            if (!tpl.DecodeTPL(args[2]))
            {
                Console.Error.WriteLine("cannot decode " + args[2]);
                return 1;
            }

            foreach (TPL_Processor.XML_DATA xml in tpl.XMLContent)
            {
                foreach (TPL_Processor.TuningParameter para in xml.lsTuningVar)
                {
                    // Only the first entry of alValue is printed, whatever its length.
                    Console.WriteLine("{0}/{1} = {2}", xml.strTypeName, para.strName, para.alValue[0]);
                }
            }
            return 0;
        }
    }
}
