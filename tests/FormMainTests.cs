/*
 * Holds the base class that every window test derives from, plus tests of the window's start, its
 * parameter grid and its template file. The base constructor copies a fresh template, builds the
 * form and deletes the signal file, so each test starts on the same data. Its helpers reach
 * non-public members by reflection, RunWorker pumps messages and answers dialogs while a worker
 * thread runs, and the grid helpers find rows and drive the grid's own validation.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SOP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Auto_Tuning.Tests
{
    /// <summary>
    /// Opens the window on the template the tuning tool hands over (stubs/tmp.tpl), as the start does.
    /// </summary>
    public abstract class WindowTestBase : IDisposable
    {
        // The program joins its folder and file names as BaseDirectory + name; under the test
        // runner BaseDirectory has no trailing separator, so the files are named the same way.
        public static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string TemplateFile = ProgramFolder + "tmp.tpl";
        public static readonly string SignalFile = ProgramFolder + "{B2938260-3B06-45E0-9F94-CD460C7F210B}";
        protected readonly FormMain Form;

        protected WindowTestBase()
        {
            Environment.SetEnvironmentVariable("temp", Path.GetTempPath().TrimEnd('/'));
            // Overwritten for each test, since the closing and template tests change tmp.tpl on
            // disk.
            File.Copy(Path.Combine(ProgramFolder, "template.tpl"), TemplateFile, true);
            Form = new FormMain();
            // Deleted after the form is built, so any signal file a test finds was written by what
            // that test did.
            File.Delete(SignalFile);
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        public static T Field<T>(object Target, string Name)
        {
            // GetField searches only the object's runtime type, so a private field declared on a
            // base class is not found. A wrong name gives null, and the cast then throws
            // NullReferenceException.
            return (T)Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Target);
        }

        public static void SetField(object Target, string Name, object Value)
        {
            Target.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Target, Value);
        }

        public static object Call(object Target, string Name, params object[] Args)
        {
            try
            {
                return Target.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Target, Args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception instead of the reflection wrapper, so a
                // failure inside the handler reaches the test as itself.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Runs Start (a click) and pumps the window's messages, as its message loop would, until
        /// the worker thread that Start returns ends; a timer on the window's thread answers
        /// each box that offers Answer with it, and any other with OK (they run loops of their own).
        /// </summary>
        protected void RunWorker(Func<Thread> Start, DialogResult Answer, int TimeoutMs = 120000)
        {
            int i32Start = Environment.TickCount;
            using (System.Windows.Forms.Timer Answering = new System.Windows.Forms.Timer() { Interval = 50 })
            {
                Answering.Tick += delegate
                {
                    // Copied to a list first, because setting DialogResult closes a modal box and
                    // so changes Application.OpenForms during the loop.
                    foreach (Form Box in Application.OpenForms.Cast<Form>().Where(x => x != Form && x.Modal).ToList())
                    {
                        // Answer is matched against the button text by its enum name, for example
                        // Yes; a box without that button gets OK.
                        Box.DialogResult = Box.Controls.OfType<Button>().Any(x => x.Text == Answer.ToString()) ? Answer : DialogResult.OK;
                    }
                };
                Answering.Start();
                Thread Worker = Start();
                while (Worker != null && Worker.IsAlive)
                {
                    // Checked before each pump, so a run that hangs past TimeoutMs (120 s by
                    // default) fails the test instead of blocking it.
                    Assert.True(Environment.TickCount - i32Start < TimeoutMs, "the run did not end");
                    // Pumping runs the answering timer, any other window timer, and whatever the
                    // worker sends to the window's thread.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Clicks a button through its handler and gives the worker thread in the field ThreadName.
        /// </summary>
        protected Thread Click(string Handler, string ThreadName)
        {
            Call(Form, Handler, Form, EventArgs.Empty);
            // Read only after the handler returns, so the handler must already have stored the
            // thread it started.
            return Field<Thread>(Form, ThreadName);
        }

        protected int DecodedValue(string Group, string Name)
        {
            WELROVIK.TPL_Processor Tpl = new WELROVIK.TPL_Processor();
            // Reads the template from disk rather than from the form's processor, so it shows only
            // what was written. Single throws if the group or the name is missing or repeated.
            Assert.True(Tpl.DecodeTPL(TemplateFile));
            return Tpl.XMLContent.Single(x => x.strTypeName == Group).lsTuningVar.Single(x => x.strName == Name).alValue[0];
        }

        /// <summary>
        /// Offers Text to the grid's own validation as an edit of Row's value; true if accepted.
        /// </summary>
        protected bool Validate(DataGridViewRow Row, string Text)
        {
            // Built through the non-public constructor with column 1, the value column whose
            // Cells[1] the other helpers read, and with Text as the proposed value; the handler
            // refuses an edit by setting Cancel.
            DataGridViewCellValidatingEventArgs Args = (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { 1, Row.Index, Text }, null);
            Call(Form, "DGV_CellValidating", Row.DataGridView, Args);
            return !Args.Cancel;
        }

        protected DataGridViewRow AdcRow(string Name)
        {
            DataGridView Grid = Field<System.Collections.Generic.List<DataGridView>>(Form, "ValueDataGridView").Single(x => x.Name == "ADC");
            // Matches column 0 exactly, and Single fails the test if the name is absent or appears
            // twice.
            return Grid.Rows.Cast<DataGridViewRow>().Single(x => (string)x.Cells[0].Value == Name);
        }
    }

    public class FormMainTests : WindowTestBase
    {
        [Fact]
        public void Start_ShowsICNameAndOneTabPerGroup()
        {
            Assert.Equal("IC Name : IXBENIX2510", Field<Label>(Form, "Lbl_ICName").Text);
            Assert.Equal(new[] { "Setting", "ADC" }, Field<TabControl>(Form, "tabTuningParameter").TabPages.Cast<TabPage>().Select(x => x.Text));
            Assert.Equal(12, Convert.ToInt32(AdcRow("PULSE_NUMBER").Cells[1].Value));
            Assert.Equal(1, global::Global.Global_Struct.ParameterBuffer.u16ReceivedFrom);
            Assert.Equal(30, global::Global.Global_Struct.ParameterBuffer.u16TX_MaxCh);
        }

        [Fact]
        public void LoadParametersFromTPL_MissingKey_ReturnsMinusOne()
        {
            WELROVIK.TPL_Processor Tpl = Field<WELROVIK.TPL_Processor>(Form, "TPLProcess");
            // The key is removed from the form's own processor, so both reads that follow miss it
            // and return -1.
            Tpl.XMLContent.Single(x => x.strTypeName == "Setting").lsTuningVar.RemoveAll(x => x.strName == "DAC_TH");
            Assert.Equal(-1, Call(Form, "LoadParametersFromTPL"));
            Assert.Equal(-1, Call(Form, "GetTuningDataFromTPLProcess", "Setting", "DAC_TH"));
        }

        [Fact]
        public void EditValue_OutsideMaxMinRefused_ValidKeptWithSignalFile()
        {
            DataGridViewRow Row = AdcRow("PULSE_NUMBER");
            // 256 and 0 lie outside the row's Max and Min, and abc is not a number. Writing the
            // accepted 20 to the cell updates the template data and writes the signal file.
            Assert.False(Validate(Row, "256"));
            Assert.False(Validate(Row, "0"));
            Assert.False(Validate(Row, "abc"));
            Assert.True(Validate(Row, "20"));
            Row.Cells[1].Value = 20;
            Assert.Equal(20, Call(Form, "GetTuningDataFromTPLProcess", "ADC", "PULSE_NUMBER"));
            Assert.True(File.Exists(SignalFile));
        }

        [Fact]
        public void Close_RewritesTemplateWithTheValuesSet()
        {
            Call(Form, "SetTuningDataToTPLProcess", "TX_PULSE_WIDTH", (ushort)90);
            Assert.Equal(90, Convert.ToInt32(AdcRow("TX_PULSE_WIDTH").Cells[1].Value));
            // The closing handler writes the values to tmp.tpl; decoding that file gives the new
            // 90 and the untouched 12.
            Call(Form, "FormMain_FormClosing", Form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            Assert.Equal(90, DecodedValue("ADC", "TX_PULSE_WIDTH"));
            Assert.Equal(12, DecodedValue("ADC", "PULSE_NUMBER"));
        }

        [Fact]
        public void Template_WithAnEmptyHeaderAndARowWithoutHint_DecodesAndEncodes()
        {
            string[] Xml =
            {
                "<Label>", "<Filename></Filename>", "<ID>1</ID>", "<Catagory>IXBENIX2510</Catagory>", "<TypeName>ADC</TypeName>",
                "<ParameterLen>1</ParameterLen>", "<StartAddr>0x10</StartAddr>",
                "<var><Name>PULSE_NUMBER</Name><Format>1</Format><Len>1</Len><Offset>0</Offset><ShowType>2</ShowType><Max>40</Max><Min>4</Min><Hide>0</Hide><Value>12</Value><ShowUI>1</ShowUI></var>",
                "</Label>",
            };
            // Each character is XORed with 0x13 and the text is saved as UTF-16, the form
            // DecodeTPL must accept here. Filename is empty and the var has no Hint.
            File.WriteAllText(TemplateFile, string.Join("\r\n", Xml.Select(x => new string(x.Select(c => (char)(c ^ 0x13)).ToArray()))), System.Text.Encoding.Unicode);
            WELROVIK.TPL_Processor Tpl = new WELROVIK.TPL_Processor();
            Assert.True(Tpl.DecodeTPL(TemplateFile));
            // Encoding back over the same file must succeed, and the value decoded from the
            // rewritten file must still be 12.
            Assert.True(Tpl.EncodeTPL(TemplateFile));
            Assert.Equal(12, DecodedValue("ADC", "PULSE_NUMBER"));
        }
    }
}
