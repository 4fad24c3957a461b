/*
 * Loads and saves tuning templates: a file whose characters are XOR-scrambled with 0x13 holds an
 * XML document that describes parameter groups and their rows. DecodeTPL unscrambles the file into
 * a temp file and hands it to LoadXml, which fills XMLContent and the header strings. EncodeTPL
 * reverses this: SaveXml writes XMLContent as XML to the same temp path, then every line is
 * scrambled into the target file and the temp file is deleted. XMLContent is the state shared
 * between these paths, and UI code can read and change it between a decode and an encode. Clone
 * copies the group and row lists into a new processor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;

namespace WELROVIK
{
    class TPL_Processor:ICloneable
    {
        /// <summary>
        /// Both DecodeTPL and EncodeTPL set this to tpl.tmp inside the folder named by the TEMP
        /// environment variable, so they reuse one temp path.
        /// </summary>
        private string XMLPath;

        /// <summary>
        /// Filled from the Filename element by LoadXml and written back by SaveXml. It is not
        /// copied by Clone.
        /// </summary>
        private string TPLFileName;
        public string TPLCodeBase;
        public string TPLCatagory;

        /// <summary>
        /// A value type. Reading one from a List gives a copy, so LoadXml reads the item, changes
        /// the copy and writes the whole struct back into the list.
        /// </summary>
        public struct TuningParameter
        {
            public string strName;
            public int inLen;               //# of digit
            public int inOffset;            //Offset from beginning of the parameter
            public int inFormat;            //Decimal = 1, Hex = 2
            public int inShowType;          //0: Track Bar ; 1: RadioBox ; 2: EditBox
            public int inMax;               //Maximum value of parameter
            public int inMin;               //Minimum value of parameter
            public int inHide;              //whether the " - " button appears or not
            public List<int> alValue;
            public string strHint;          //hint string
            public int inShowUI;            //whether the group box appears or not
            public bool boOutputable;       //Set whether this row can be output(Write packet)
            public string strOutputString;  //If this row can't be output, set a string for output command

            /// <summary>
            /// This overload leaves boOutputable true and strOutputString empty. The Value list is
            /// stored by reference.
            /// </summary>
            public TuningParameter(string Name, int Len, int offset, int Format, int ShowType, int Max, int Min, int Hide, List<int> Value, string Hint, int ShowUI)
            {
                this.strName = Name;
                this.inLen = Len;
                this.inOffset = offset;
                this.inFormat = Format;
                this.inShowType = ShowType;
                this.inMax = Max;
                this.inMin = Min;
                this.inHide = Hide;
                this.alValue = Value;
                this.strHint = Hint;
                this.inShowUI = ShowUI;
                this.boOutputable = true;
                this.strOutputString = "";
            }
            public TuningParameter(string Name, int Len, int offset, int Format, int ShowType, int Max, int Min, int Hide, List<int> Value, string Hint, int ShowUI, bool Outputable, string OutputString)
            {
                this.strName = Name;
                this.inLen = Len;
                this.inOffset = offset;
                this.inFormat = Format;
                this.inShowType = ShowType;
                this.inMax = Max;
                this.inMin = Min;
                this.inHide = Hide;
                this.alValue = Value;
                this.strHint = Hint;
                this.inShowUI = ShowUI;
                this.boOutputable = Outputable;
                this.strOutputString = OutputString;
            }

            /// <summary>
            /// Uses the 11-argument constructor, so the result always has boOutputable true and
            /// strOutputString "" whatever the source held. It also gets the same alValue list
            /// instance, not a copy.
            /// </summary>
            public TuningParameter Clone()
            {
                return new TuningParameter(this.strName, this.inLen, this.inOffset, this.inFormat, this.inShowType, this.inMax, this.inMin, this.inHide, this.alValue, this.strHint, this.inShowUI);
            }
        }

        /// <summary>
        /// One ID group from the template. Its rows live in lsTuningVar. Of its fields, SaveXml
        /// writes only inID, strTypeName, inParaLen and inStartAddr.
        /// </summary>
        public struct XML_DATA            //Save XML input data
        {
            public bool boVisible;
            public int inID;
            public string strTypeName;
            public int inStartAddr;         //start address of this type
            public int inParaLen;           //Parameter(include CRC byte if have CRC byte) length      
            public int inParaSize;          //Real size of whole parameter(Means there are how many need to implement "Read Back" function)
            public List<TuningParameter> lsTuningVar;      //List of each parameter value
        }

        /// <summary>
        /// Holds one entry per ID element, in file order. DecodeTPL clears it before anything else.
        /// </summary>
        public List<XML_DATA> XMLContent = new List<XML_DATA>();         //XML content



        ////////////// Decode TPL file//////////////
        public bool DecodeTPL(string FilePath)         //path: path of file
        {
            // Stays true unless the file is missing. Failures in reading, unscrambling or XML
            // parsing throw instead of returning false.
            bool boRet = true;

            // The list is cleared before the existence check, so a missing file also leaves
            // XMLContent empty.
            this.XMLContent.Clear();
            if(File.Exists(FilePath)==false)
            { 
                boRet = false;
                return boRet;
            }

            List<string> strLines = new List<string>();
            List<string> strFinalResult = new List<string>();
            char[] c= new char[512];

            this.XMLPath = System.Environment.GetEnvironmentVariable("temp") + "\\tpl.tmp"; 

            // Reads the source with the system default code page. ReadLine removes the line
            // endings, and the writer below adds CRLF back.
            StreamReader reader = new StreamReader(FilePath, Encoding.Default);
            while (reader.Peek() >= 0)
            {
                strLines.Add(reader.ReadLine());
            }
            reader.Close();

            int i, j;
            short s16LowByte, s16HighByte;
            for (i = 0; i < strLines.Count; i++)
            {
                c = strLines[i].ToCharArray();
                for (j = 0; j < strLines[i].Length; j++)
                {
                    // XORs the low byte with 0x13. The high byte is XORed only when it is
                    // non-zero, so characters below 0x100 keep a zero high byte. For example, 'A'
                    // (0x41) becomes 0x41 ^ 0x13 = 0x52, 'R'.
                    s16LowByte = Convert.ToInt16((c[j] & 0xFF) ^ 0x13);
                    s16HighByte = Convert.ToInt16((c[j] & 0xFF00) >> 8);
                    if (s16HighByte != 0)
                    {
                        s16HighByte = Convert.ToInt16((s16HighByte ^ 0x13) << 8);
                    }
                    c[j] = Convert.ToChar(s16LowByte + s16HighByte);
                }
                strFinalResult.Add(new string(c));
            }

            // Writes the unscrambled lines as UTF-16 to the temp path, which LoadXml then parses.
            // DecodeTPL does not delete this file.
            StreamWriter writer = new StreamWriter(XMLPath, false, Encoding.Unicode);
            for (int k = 0; k < strFinalResult.Count; k++)
            {
                writer.Write(strFinalResult[k] + "\r\n");
            }
            writer.Close();

            LoadXml(XMLPath);

            return boRet;
        }

        /// <summary>
        /// Reads a flat list of elements under the root. An element with more than one child node
        /// is a var row attached to the latest ID group; any other element, an empty one included,
        /// is a header field.
        /// </summary>
        private bool LoadXml(string XMLPath)
        {
            bool boRet = true;
            string strMatch;
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, the parser does not fetch external resources such as DTDs or
            // entities named in the document.
            xmldoc.XmlResolver = null;
            XmlNode xmlnode;
            XmlNodeList xmlChildList;
            XML_DATA struXmlData = new XML_DATA();
            TuningParameter struTuning = new TuningParameter();
            // Starts at -1 so that the first ID element moves it to index 0. A header field such
            // as TypeName that comes before any ID also indexes -1 and throws.
            int inXmlCount = -1;
            // Reset to -1 at each ID, so row indexes count from 0 within each group.
            int inTuningCount = -1;

            try
            {
                xmldoc.Load(XMLPath);
            }
            catch (System.Exception ex)
            {
                // Rethrows, so a malformed document ends DecodeTPL with an exception and not a
                // false result.
                throw ex;
            }

            xmlnode = xmldoc.DocumentElement;

            if (xmlnode.HasChildNodes == true)
            {
                xmlChildList = xmlnode.ChildNodes;
                for (int i = 0; i < xmlChildList.Count; i++)
                {
                    XmlNodeList cChildList = xmlChildList.Item(i).ChildNodes;

                    // A var before the first ID indexes -1 and throws.
                    if (cChildList.Count > 1)
                    {
                        inTuningCount++;
                        // Adds an empty row first, then fills it field by field through
                        // read-modify-write, because the list holds struct copies.
                        XMLContent[inXmlCount].lsTuningVar.Add(new TuningParameter());

                        struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];

                        // Each row gets its own Value list before any Value child adds to it. Hint
                        // and the output fields get defaults for rows that do not set them.
                        struTuning.alValue = new List<int>();
                        struTuning.boOutputable = true;
                        struTuning.strOutputString = "";
                        struTuning.strHint = "";

                        XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;

                        for (int j = 0; j < cChildList.Count; j++)
                        {
                            strMatch = cChildList.Item(j).Name;
                            if (strMatch == "Name")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.strName = cChildList.Item(j).InnerText;
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Format")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    // byte.Parse accepts only 0 to 255, so a Format, Len, Offset,
                                    // ShowType, Hide or ShowUI outside that range throws
                                    // OverflowException. These fields accept decimal text only.
                                    struTuning.inFormat = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Len")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.inLen = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Offset")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.inOffset = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "ShowType")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.inShowType = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Max")
                            {
                                    // ToUpper lets both 0x and 0X mark hex. For example, "0x1F"
                                    // parses as 31, while "1F" with no prefix throws
                                    // FormatException.
                                    strMatch = cChildList.Item(j).InnerText.ToUpper();
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    if (strMatch.StartsWith("0X")) struTuning.inMax = int.Parse(strMatch.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                                    else struTuning.inMax = int.Parse(strMatch);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Min")
                            {
                                    strMatch = cChildList.Item(j).InnerText.ToUpper();
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    if (strMatch.StartsWith("0X")) struTuning.inMin = int.Parse(strMatch.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                                    else struTuning.inMin = int.Parse(strMatch);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Hide")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.inHide = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Value")
                            {
                                    // Each Value child appends one entry, so a row with three
                                    // Value elements ends up with three entries, in document
                                    // order.
                                    strMatch = cChildList.Item(j).InnerText.ToUpper();
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    if (strMatch.StartsWith("0X") == true)
                                    {
                                        struTuning.alValue.Add(int.Parse(strMatch.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier));

                                    }
                                    else
                                    {
                                        struTuning.alValue.Add(int.Parse(strMatch));
                                    }
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "Hint")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.strHint = cChildList.Item(j).InnerText;
                                    // Turns the two characters backslash and n into CRLF. SaveXml
                                    // turns CRLF back into backslash-n, so multi-line hints
                                    // survive a save and load.
                                    struTuning.strHint = struTuning.strHint.Replace("\\n", "\r\n");
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                            else if (strMatch == "ShowUI")
                            {
                                    struTuning = XMLContent[inXmlCount].lsTuningVar[inTuningCount];
                                    struTuning.inShowUI = byte.Parse(cChildList.Item(j).InnerText);
                                    XMLContent[inXmlCount].lsTuningVar[inTuningCount] = struTuning;
                            }
                        }
                    }
                    else
                    {
                        // A single-child or empty element is matched by its name here. Names not
                        // listed below are ignored.
                        strMatch = xmlChildList.Item(i).Name;
                        if (strMatch == "Filename")
                        {
                            TPLFileName = xmlChildList.Item(i).InnerText;
                        }
                        else if (strMatch == "Serial")
                        {
                            TPLCodeBase = xmlChildList.Item(i).InnerText;
                        }
                        else if (strMatch == "Catagory")
                        {
                            // There is only one category field, so when several groups each carry
                            // a Catagory, the last one read wins.
                            TPLCatagory = xmlChildList.Item(i).InnerText;
                        }
                        else if (strMatch == "ID")
                        {
                            // Opens a new group that later TypeName, ParameterLen, StartAddr and
                            // var elements attach to. inParaSize and inStartAddr keep their
                            // default of 0 until set.
                            inXmlCount++;
                            inTuningCount = -1;
                            XMLContent.Add(new XML_DATA());
                            struXmlData = XMLContent[inXmlCount];
                            struXmlData.inID = byte.Parse(xmlChildList.Item(i).InnerText);
                            struXmlData.boVisible = true;
                            struXmlData.lsTuningVar = new List<TuningParameter>();
                            XMLContent[inXmlCount] = struXmlData;
                        }
                        else if (strMatch == "TypeName")
                        {
                            struXmlData = XMLContent[inXmlCount];
                            struXmlData.strTypeName = xmlChildList.Item(i).InnerText;
                            XMLContent[inXmlCount] = struXmlData;
                        }
                        else if (strMatch == "ParameterLen")
                        {
                            struXmlData = XMLContent[inXmlCount];
                            struXmlData.inParaLen = byte.Parse(xmlChildList.Item(i).InnerText);
                            XMLContent[inXmlCount] = struXmlData;
                        }
                        else if (strMatch == "StartAddr")
                        {
                            strMatch = xmlChildList.Item(i).InnerText.ToUpper();
                            // Removes 0X wherever it occurs and always parses the rest as hex, so
                            // both "0x10" and "10" give 16.
                            strMatch = strMatch.Replace("0X","");
                            struXmlData = XMLContent[inXmlCount];
                            struXmlData.inStartAddr = int.Parse(strMatch, System.Globalization.NumberStyles.AllowHexSpecifier);
                            XMLContent[inXmlCount] = struXmlData;
                        }
                    }
                }
            }
            return boRet;
        }
        ////////////////////////////////////////////


        ////////////// Encode TPL file//////////////
        public bool EncodeTPL(string FilePath)
        {
            // Always returned as true. Write or IO failures surface as exceptions.
            bool boRet = true;

            List<string> strScrambledLines = new List<string>();
            List<string> strPlainLines = new List<string>();
            char[] c = new char[512];

            this.XMLPath = System.Environment.GetEnvironmentVariable("temp") + "\\tpl.tmp";

            // SaveXml writes UTF-16 with a byte-order mark, which is what the Unicode reader below
            // expects.
            SaveXml(XMLPath);


            StreamReader reader = new StreamReader(XMLPath, Encoding.Unicode);
            while (reader.Peek() >= 0)
            {
                strPlainLines.Add(reader.ReadLine());
            }
            reader.Close();

            int i, j;
            for (i = 0; i < strPlainLines.Count; i++)
            {
                c = strPlainLines[i].ToCharArray();
                for (j = 0; j < strPlainLines[i].Length; j++)
                {
                    // XORs the whole character with 0x13. Because 0x13 is below 0x100, only the
                    // low byte changes; for example, 'R' (0x52) becomes 0x41, 'A'.
                    c[j] ^= (char)0x13;
                }
                strScrambledLines.Add(new string(c));
            }

            // The scrambled file is written as UTF-16, which replaces any existing file at
            // FilePath.
            StreamWriter writer = new StreamWriter(FilePath, false, Encoding.Unicode);
            for (int k = 0; k < strScrambledLines.Count; k++)
            {
                writer.Write(strScrambledLines[k] + "\r\n");
            }
            writer.Close();

            //Remove temp file
            File.Delete(XMLPath);
            
            return boRet;
        }

        /// <summary>
        /// Writes every group and row of XMLContent as the flat element list that LoadXml expects.
        /// Values are written in decimal, StartAddr as hex with a 0x prefix, and inParaSize,
        /// boVisible, boOutputable and strOutputString are not written at all.
        /// </summary>
        private bool SaveXml(string XMLPath)
        {
            // Built in memory and written in one step, so a failure leaves no file open.
            StringWriter writer = new StringWriter();

            writer.Write("<?xml version=\"1.0\"?>\n");

            writer.Write("<Label>\n");
            writer.Write("\t<Filename>{0}</Filename>\n", TPLFileName);
            writer.Write("\t<Serial>{0}</Serial>\n", TPLCodeBase);
            for (int i = 0; i < XMLContent.Count; i++)
            {
                XML_DATA struXmlData = XMLContent[i];

                writer.Write("\t<ID>{0}</ID>\n", struXmlData.inID);
                // The one TPLCatagory is repeated after every ID, so LoadXml reads back the same
                // value from each group.
                writer.Write("\t<Catagory>{0}</Catagory>\n", TPLCatagory);
                writer.Write("\t<TypeName>{0}</TypeName>\n", struXmlData.strTypeName);
                writer.Write("\t<ParameterLen>{0}</ParameterLen>\n", struXmlData.inParaLen);
                // The X format together with the 0x prefix gives text such as 0x1A0, which the
                // StartAddr parsing in LoadXml reads back as 416.
                writer.Write("\t<StartAddr>0x{0:X}</StartAddr>\n", struXmlData.inStartAddr);

                for (int j = 0; j < struXmlData.lsTuningVar.Count; j++)
                {
                    TuningParameter struTuning = struXmlData.lsTuningVar[j];
                    writer.Write("\t<var>\n");

                    writer.Write("\t\t<Name>{0}</Name>\n", struTuning.strName);
                    writer.Write("\t\t<Format>{0}</Format>\n", struTuning.inFormat);
                    writer.Write("\t\t<Len>{0}</Len>\n", struTuning.inLen);
                    writer.Write("\t\t<Offset>{0}</Offset>\n", struTuning.inOffset);
                    writer.Write("\t\t<ShowType>{0}</ShowType>\n", struTuning.inShowType);
                    writer.Write("\t\t<Max>{0}</Max>\n", struTuning.inMax);
                    writer.Write("\t\t<Min>{0}</Min>\n", struTuning.inMin);
                    writer.Write("\t\t<Hide>{0}</Hide>\n", struTuning.inHide);
                    for (int k = 0 ;k < struTuning.alValue.Count; k++)
                    {
                        writer.Write("\t\t<Value>{0}</Value>\n", struTuning.alValue[k]);
                    }
                    // Reverses the conversion in LoadXml so that multi-line hints fit on a single
                    // line of the saved file.
                    writer.Write("\t\t<Hint>{0}</Hint>\n", struTuning.strHint.Replace("\r\n", "\\n"));
                    writer.Write("\t\t<ShowUI>{0}</ShowUI>\n", struTuning.inShowUI);

                    writer.Write("\t</var>\n");
                    writer.Write("\n");
                }
            }
            writer.Write("</Label>\n");

            writer.Flush();
			writer.Close();
            // UnicodeEncoding(false, true) is little-endian UTF-16 with a byte-order mark, the
            // same encoding the reader in EncodeTPL uses.
            File.WriteAllText(XMLPath, writer.ToString(), new UnicodeEncoding(false, true));
            return true;
        }


        ///<summary>
        ///Shallow Clone
        ///</summary>
        public object Clone()
        {
            // The copy gets new group and row lists, but TPLFileName, TPLCodeBase and TPLCatagory
            // stay null in it.
            TPL_Processor tpl = new TPL_Processor();

            tpl.XMLContent = new List<XML_DATA>();
            for (int i = 0; i < this.XMLContent.Count; i++)
            {
                XML_DATA Data = new XML_DATA();
                Data.lsTuningVar = new List<TuningParameter>();

                Data.boVisible = this.XMLContent[i].boVisible;
                Data.inID = this.XMLContent[i].inID;
                Data.inParaLen = this.XMLContent[i].inParaLen;
                Data.inParaSize = this.XMLContent[i].inParaSize;
                Data.inStartAddr = this.XMLContent[i].inStartAddr;
                Data.strTypeName = this.XMLContent[i].strTypeName;

                for(int j=0;j<this.XMLContent[i].lsTuningVar.Count;j++)
                {
                    // Rebuilt through the 11-argument constructor, so boOutputable becomes true
                    // and strOutputString "". The alValue reference is passed as is, so the clone
                    // and the source share each Value list.
                    TuningParameter Tuning = new TuningParameter(
                        this.XMLContent[i].lsTuningVar[j].strName,
                        this.XMLContent[i].lsTuningVar[j].inLen,
                        this.XMLContent[i].lsTuningVar[j].inOffset,
                        this.XMLContent[i].lsTuningVar[j].inFormat,
                        this.XMLContent[i].lsTuningVar[j].inShowType,
                        this.XMLContent[i].lsTuningVar[j].inMax,
                        this.XMLContent[i].lsTuningVar[j].inMin,
                        this.XMLContent[i].lsTuningVar[j].inHide,
                        this.XMLContent[i].lsTuningVar[j].alValue,
                        this.XMLContent[i].lsTuningVar[j].strHint,
                        this.XMLContent[i].lsTuningVar[j].inShowUI);
                    Data.lsTuningVar.Add(Tuning);
                }

                tpl.XMLContent.Add(Data);
            }

            return tpl;
        }
    }
}
