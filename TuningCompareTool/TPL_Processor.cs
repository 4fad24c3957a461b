/*
 * Reads a parameter template whose characters have their bytes XORed with 0x13, restores the text
 * and parses it as XML. The result is a list of parameter groups, each holding tuning parameter
 * descriptions. DecodeTPL reverses the transform line by line, writes the text to a temporary
 * UTF-16 file, hands that path to LoadXml and then deletes the file. LoadXml walks the root's
 * children in document order: a child with at most one child node is a header field, and an ID
 * field opens a new group. A child with more nodes is one parameter, appended to the latest group.
 * XMLContent holds the shared result and is cleared at the start of each DecodeTPL call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.IO;

namespace TuningCompareTool
{
    class TPL_Processor : ICloneable
    {
        /// <summary>
        /// Temporary file path; DecodeTPL sets it and passes it to LoadXml in the same call.
        /// </summary>
        private String XMLPath;

        /// <summary>
        /// A struct, so code here edits an entry by copying it out of lsTuningVar, changing the
        /// copy and storing it back.
        /// </summary>
        public struct TuningParameter
        {
            public String strName;          // 参数名称
            public Int32 inLen;             // 长度
            public Int32 inOffset;          // x=1, offset 0; x=4, offset 2
            public Int32 inFormat;          // Hex = 0x04, Byte = 00, Int32 = 06, Signed = 0x010, Unsigned = 00
            public Int32 inShowType;        // Control Type, when 0 show as ComboBox, 1 show as Text Box
            public Int32 inMax;             // 范围上限
            public Int32 inMin;             // 范围下限
            public Boolean boHide;          // Reserved
            /// <summary>
            /// Holds boxed Int32 values from Value elements, in document order.
            /// </summary>
            public ArrayList alValue;       // 涵盖范围内属性值
            public String strHint;          // 提示视窗显示内容
            public Boolean boOutputable;    // if or not output this para
            public String strOutputString;  // after translate string, save string

            /// <summary>
            /// Sets boOutputable to true and strOutputString to empty; the longer overload takes
            /// both as arguments.
            /// </summary>
            public TuningParameter(String Name, Int32 Len, Int32 offset, Int32 Format, Int32 ShowType, Int32 Max, Int32 Min, Boolean Hide, ArrayList Value, String Hint)
            {
                strName = Name;
                inLen = Len;
                inOffset = offset;
                inFormat = Format;
                inShowType = ShowType;
                inMax = Max;
                inMin = Min;
                boHide = Hide;
                alValue = Value;
                strHint = Hint;
                boOutputable = true;
                strOutputString = "";
            }

            public TuningParameter(String Name, Int32 Len, Int32 offset,
                                   Int32 Format, Int32 ShowType, Int32 Max, Int32 Min,
                                   Boolean Hide, ArrayList Value, String Hint,
                                   Boolean Outputable, String OutputString)
            {
                strName = Name;
                inLen = Len;
                inOffset = offset;
                inFormat = Format;
                inShowType = ShowType;
                inMax = Max;
                inMin = Min;
                boHide = Hide;
                alValue = Value;
                strHint = Hint;
                boOutputable = Outputable;
                strOutputString = OutputString;
            }

            /// <summary>
            /// Gives the copy its own alValue list, so adding to one list does not change the
            /// other. boOutputable and strOutputString are not carried over; the short constructor
            /// resets them to true and empty.
            /// </summary>
            public TuningParameter Clone()
            {
                return new TuningParameter(strName, inLen, inOffset, inFormat, inShowType, inMax, inMin,
                                            boHide, (ArrayList)alValue.Clone(), strHint);
            }
        }

        /// <summary>
        /// One parameter group opened by an ID element; like TuningParameter it is updated by
        /// copying it out, changing it and writing it back.
        /// </summary>
        public struct XML_DATA
        {
            public Boolean boVisible;             // 用于参数显示设定，若无参数设为false则不显示对应参数类型
            public Int32 inID;                    // 参数类型索引
            public String strTypeName;            // 参数类型名称
            public Int32 inStartAddr;             // 参数起始结束位址
            public Int32 inParaLen;               // 扇区比例
            public Int32 inParaSize;              // CommExpert可调參數Tab preset大小

            public List<TuningParameter> lsTuningVar;// 创建一个structure，其内容有变数名称、变数显示Formate、变数显示型式、最大值与最小值、是否隐藏、
        }

        /// <summary>
        /// Filled by LoadXml in the order the ID elements appear; groups are found by position in
        /// the list, not by inID.
        /// </summary>
        public List<XML_DATA> XMLContent = new List<XML_DATA>();

        /// <summary>
        /// These three are set from the root-level Filename, Serial and Catagory elements.
        /// </summary>
        private String TPLFileName;             // 參數套Model Name
        private String TPLCodeBase;             // 參數套ID
        private String TPLCatagory;             // 資料夾名


        public Boolean DecodeTPL(String FilePath)
        {
            Boolean boIsDecodeSuccess = true;

            // Cleared before the existence check, so a missing file also leaves an empty list.
            XMLContent.Clear();

            if (!File.Exists(FilePath))
            {
                boIsDecodeSuccess = false;
                return boIsDecodeSuccess;
            }

            // One entry per text line, without its line break.
            List<String> lsEncrypt = new List<String>();      // 存储编码后tpl档中的字串
            List<String> lsDecrypt = new List<String>();      // 存储解码后的字串
            Char[] chEncrypt = new Char[512];

            // A fixed name in the folder named by the temp environment variable; any file already
            // there is overwritten by the writer below.
            XMLPath = Environment.GetEnvironmentVariable("temp") + "\\tpl.tmp";// 建立名为tpl且位于Windows temp资料夹底下的档案

            // Read with the platform's default encoding, so the characters passed to the XOR step
            // depend on that setting.
            StreamReader srTPL = new StreamReader(FilePath, Encoding.Default);

            while (srTPL.Peek() >= 0)
            {
                lsEncrypt.Add(srTPL.ReadLine());// 透过StreamReader一行一行de说lsEncrypt = 整份TPL档案
            }
            srTPL.Close();

            // 解码
            for (Int32 i = 0; i < lsEncrypt.Count; i++)
            {
                chEncrypt = lsEncrypt[i].ToCharArray();
                for (Int32 j = 0; j < lsEncrypt[i].Length; j++)
                {
                    // & binds tighter than ^, so this is (c & 0xFF) ^ 0x13. Example: 'A' (0x41)
                    // gives low byte 0x52 and a zero high byte, so the result is 'R'; XORing again
                    // gives 0x41 back.
                    Int32 inLowByte = chEncrypt[j] & 0xFF ^ 0x13;
                    Int32 inHighByte = (chEncrypt[j] & 0xFF00) >> 8;
                    // A zero high byte stays zero instead of becoming 0x13, so single-byte
                    // characters remain single-byte; a nonzero one is XORed and moved back into
                    // the upper 8 bits.
                    if (inHighByte != 0)
                    {
                        inHighByte = (inHighByte ^ 0x13) << 8;
                    }
                    chEncrypt[j] = Convert.ToChar(inLowByte + inHighByte);
                }
                // ReadLine removed the line breaks; they are added back as CRLF when the lines are
                // written out.
                lsDecrypt.Add(new string(chEncrypt));
            }

            // UTF-16 with a byte-order mark written by StreamWriter, which XmlDocument.Load
            // recognises.
            StreamWriter swTemp = new StreamWriter(XMLPath, false, Encoding.Unicode);
            for (Int32 i = 0; i < lsDecrypt.Count; i++)
            {
                swTemp.Write(lsDecrypt[i] + "\r\n");
            }
            swTemp.Close();

            // The result of LoadXml is ignored here. An exception from parsing leaves DecodeTPL
            // before File.Delete runs.
            LoadXml(XMLPath, ref XMLContent);
            File.Delete(XMLPath);

            // True here only means the file existed; parse problems show up as exceptions, not as
            // false.
            return boIsDecodeSuccess;
        }

        //解析XML资料，并传回指标XMLList陈列。
        private Boolean LoadXml(String XMLPath, ref List<XML_DATA> XMLContent)
        {
            Boolean boIsDecodeSuccess = true;

            String strTempName;
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            doc.XmlResolver = null;
            XmlNode root;
            XmlNodeList xnlTPLModel;
            XML_DATA methodTemp = new XML_DATA();
            TuningParameter methodTemp2 = new TuningParameter();

            // Stays -1 until the first ID element, so a parameter or a TypeName, ParameterLen or
            // StartAddr element before any ID indexes XMLContent[-1] and throws
            // ArgumentOutOfRangeException.
            Int32 MethodIndex = -1; //Method Type陈列索引
            // Reset to -1 at each ID, so it always equals the index of the latest group's last
            // parameter.
            Int32 TuningIndex = -1; //Tuning Variables陈列索引

            doc.Load(XMLPath); //将XML档的资料下载到doc型态的档案里
            root = doc.DocumentElement;

            if (root.HasChildNodes)//当XMLList有子节点数大于0时（先预设有资料）
            {
                xnlTPLModel = root.ChildNodes; //把子节点列表放进nodes这个XMLNodeList（节点容器）里

                // Only the root's direct children are walked; a parameter's own children are read
                // one level further down.
                for (Int32 i = 0; i < xnlTPLModel.Count; i++)//只用位于ParameterGroup下的nodes解析
                {
                    XmlNodeList xnGroup = xnlTPLModel.Item(i).ChildNodes;   //放进Node[i]子节点
                    if (xnGroup.Count > 1)//More than one child node: a parameter (an empty element or a comment is not one)
                    {
                        TuningIndex++;//_TuningIndex的值往上游移动， _TuningIndex = _XMLContent[_MethodIndex].lsTuningVar.Count
                        // A blank entry is added first and then filled field by field at
                        // TuningIndex.
                        XMLContent[MethodIndex].lsTuningVar.Add(new TuningParameter());//新增一个参数表格
                        // The List indexer returns a copy of the struct, so fields cannot be set
                        // on XMLContent[i].lsTuningVar[j] directly; the copy is changed and
                        // assigned back.
                        methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                        // A default struct has alValue null, so a fresh list is needed before any
                        // Value child adds to it.
                        methodTemp2.alValue = new ArrayList();
                        methodTemp2.boOutputable = true;
                        methodTemp2.strOutputString = "";

                        XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;

                        // >2时为属性或字母
                        for (Int32 k = 0; k < xnGroup.Count; k++) //放入Node[i].Childrem[k]
                        {
                            // Element names are matched case-sensitively; unknown names, text
                            // nodes and comments fall through every branch and are ignored.
                            strTempName = xnGroup.Item(k).Name;
                            if (strTempName == "Name")//当子子节点名称是变数名称
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                methodTemp2.strName = xnGroup.Item(k).InnerText;//当茶树名称为Name时就放到：
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Format")//当子子节点名称是变数型态
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                // Byte.Parse limits Format, Len, Offset and ShowType to decimal 0
                                // to 255; anything else throws FormatException or
                                // OverflowException.
                                methodTemp2.inFormat = (Byte.Parse(xnGroup.Item(k).InnerText));
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Len")//当子子节点名称是变数长度
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                methodTemp2.inLen = (Byte.Parse(xnGroup.Item(k).InnerText));
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Offset")//当子子节点名称是变数OFFSET
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                methodTemp2.inOffset = (Byte.Parse(xnGroup.Item(k).InnerText));
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "ShowType")//当子子节点名称是变数显示型式
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                methodTemp2.inShowType = (Byte.Parse(xnGroup.Item(k).InnerText));
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;

                            }
                            else if (strTempName == "Max")//当子子节点名称是变数最大值
                            {
                                // Uppercasing lets both "0x" and "0X" match; "0x1F" becomes "0X1F"
                                // and parses as 31. Text without the prefix is read as decimal,
                                // and a leading minus sign is accepted.
                                strTempName = xnGroup.Item(k).InnerText.ToUpper();//若字串开头为0X表示回传为16进制数且转换大写型
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                if (strTempName.StartsWith("0X"))//大写型式的strTempName的开头
                                {
                                    // AllowHexSpecifier reads the digits as raw bits, so
                                    // "0xFFFFFFFF" gives -1.
                                    methodTemp2.inMax = Int32.Parse(strTempName.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);//即开头若为0X则从对应的档跑出16进位数放进去
                                }
                                else
                                {
                                    methodTemp2.inMax = Int32.Parse(strTempName);//cale10进位数
                                }
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Min")//当子子节点名称是变数最小值
                            {
                                strTempName = xnGroup.Item(k).InnerText.ToUpper();
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                if (strTempName.StartsWith("0X"))//大写型式的strTempName的开头
                                {
                                    methodTemp2.inMin = Int32.Parse(strTempName.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);//即开头若为0X则从对应的档跑出16进位数放进去
                                }
                                else
                                {
                                    methodTemp2.inMin = Int32.Parse(strTempName);//cale10进位数
                                }
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Hide")//当子子节点名称是变数是否隐藏
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                // Hide 0 means hidden; any other byte value means shown.
                                if ((byte.Parse(xnGroup.Item(k).InnerText)) == 0)//如果值为0则隐藏
                                {
                                    methodTemp2.boHide = true;
                                }
                                else
                                {
                                    methodTemp2.boHide = false;
                                }
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                            else if (strTempName == "Value")//当子子节点名称是选项值(ComboBox)
                            {
                                strTempName = xnGroup.Item(k).InnerText.ToUpper();
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                if (strTempName.StartsWith("0X"))
                                {
                                    // Each Value element adds one entry, so repeated Value
                                    // elements build the option list in document order.
                                    methodTemp2.alValue.Add(Int32.Parse(strTempName.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier));
                                }
                                else
                                {
                                    methodTemp2.alValue.Add(Int32.Parse(strTempName));
                                }
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;

                            }
                            else if (strTempName == "Hint")//当子子节点名称是提示视窗弹出字样
                            {
                                methodTemp2 = XMLContent[MethodIndex].lsTuningVar[TuningIndex];
                                methodTemp2.strHint = (xnGroup.Item(k).InnerText);
                                // Turns the two characters backslash and n into a CRLF line break.
                                methodTemp2.strHint = methodTemp2.strHint.Replace("\\n", "\r\n");
                                XMLContent[MethodIndex].lsTuningVar[TuningIndex] = methodTemp2;
                            }
                        }
                    }
                    else
                    {
                        // Header fields are matched by the element's own name and read from its
                        // whole inner text.
                        strTempName = xnlTPLModel.Item(i).Name;
                        if (strTempName == "Filename") //当子子节点名称是TPL档名字样
                        {
                            TPLFileName = xnlTPLModel.Item(i).InnerText;
                        }
                        else if (strTempName == "Serial") //当子子节点名称是序号字样
                        {
                            TPLCodeBase = xnlTPLModel.Item(i).InnerText;

                        }

                        else if (strTempName == "Catagory")
                        {
                            TPLCatagory = xnlTPLModel.Item(i).InnerText;
                        }
                        else if (strTempName == "ID")//当子子节点名称是选型码字样
                        {
                            // Each ID appends a new group to XMLContent; the header fields and
                            // parameters that follow go to it until the next ID.
                            MethodIndex++;//所有位于XMLContent[<]的ID主要是作用在分辨该主要参数类型，即Engine Function Control Info
                            TuningIndex = -1;//是用来记住现在我们在解析的这个tplmodel的内容
                            //这一段会将更下一层的代码都跑完，等代码节点为ID的全部跑完后再跑与ID同层的，所以各同层我们都可替它取名为ID1，ID2，这样就不会重复取名

                            XMLContent.Add(new XML_DATA());
                            methodTemp = XMLContent[MethodIndex];
                            // The ID text is parsed as a byte, so it must be decimal 0 to 255.
                            methodTemp.inID = Byte.Parse(xnlTPLModel.Item(i).InnerText);
                            methodTemp.boVisible = true;
                            methodTemp.lsTuningVar = new List<TuningParameter>();
                            // Stores the prepared group back; its lsTuningVar list now exists for
                            // the parameters that follow.
                            XMLContent[MethodIndex] = methodTemp;
                        }
                        else if (strTempName == "TypeName")//当子子节点名称是选型码名称字样
                        {
                            methodTemp = XMLContent[MethodIndex];
                            methodTemp.strTypeName = (xnlTPLModel.Item(i).InnerText);
                            XMLContent[MethodIndex] = methodTemp;
                        }
                        else if (strTempName == "ParameterLen")//当子子节点名称是变数总长度
                        {
                            methodTemp = XMLContent[MethodIndex];
                            // Parsed as a byte, so decimal 0 to 255.
                            methodTemp.inParaLen = (Byte.Parse(xnlTPLModel.Item(i).InnerText));
                            XMLContent[MethodIndex] = methodTemp;
                        }
                        else if (strTempName == "StartAddr")//当子子节点名称是变数起始位址
                        {
                            strTempName = xnlTPLModel.Item(i).InnerText.ToUpper();
                            // Removes every "0X", not only a leading one, before reading hex, so
                            // "0x1000" gives 4096.
                            strTempName = strTempName.Replace("0X", "");
                            methodTemp = XMLContent[MethodIndex];
                            methodTemp.inStartAddr = Int32.Parse(strTempName, System.Globalization.NumberStyles.AllowHexSpecifier);
                            XMLContent[MethodIndex] = methodTemp;
                        }
                    }
                }//for
            }
            // Nothing in this method sets the flag to false; failures surface only as exceptions.
            return boIsDecodeSuccess;
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the clone shares XMLContent and the lists inside
        /// it with this instance.
        /// </summary>
        public object Clone()
        {
            return (this.MemberwiseClone());
        }
    }
}
