/*
 * Exposes the main window's protected and private members, so tests can drive it without a device,
 * and supplies a recording port and a mouse-press helper. TestForm runs the load step when it is
 * constructed, maps stages through its own enum, and reaches private fields by reflection. Test
 * parallelization is off for the whole assembly, because the tests share one device link and swap
 * the process console.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using FenriLia.BrareDex.Objects;
using PGPI4053_Control;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Form1 as the program builds it, with its protected members in reach of the tests.</summary>
    public class TestForm : Form1
    {
        /// <summary>
        /// OnLoad is called by hand so the window is built before Show, which several tests never
        /// call.
        /// </summary>
        public TestForm() { OnLoad(EventArgs.Empty); }
        public cSetsPanel Panel { get { return pTable; } }
        /// <summary>
        /// Casts by underlying number, so the nested eStage must keep the order of Form1.eStage.
        /// </summary>
        public eStage Stage { get { return (eStage)ProgrammStage; } set { ProgrammStage = (Form1.eStage)value; } }
        public new enum eStage { None, DetectDevices, Ask, Talk }
        public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
        public void Gpi(byte b) { UpdateStatus(b); }
        public void Reply(params byte[] body) { Decode_5566in(new cMessage(body)); }
        /// <summary>
        /// Installs cmd as the command channel and lets PutCMDs queue what the window wants to
        /// send. It then ticks once so the queue reaches the port.
        /// </summary>
        public void Send(cChannel cmd) { Cha_CMD = cmd; tact = 0; PutCMDs(); cmd.Tick(); }
        /// <summary>
        /// Marks the connection open by setting the private CMode field through reflection.
        /// </summary>
        public void Open() { typeof(Form1).GetField("CMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, System.Data.ConnectionState.Open); }
        /// <summary>
        /// Looks the field up on Form1, since this class adds none. A wrong name makes GetField
        /// return null, so GetValue throws.
        /// </summary>
        public Control Part(string name) { return (Control)GetType().BaseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); }
    }

    /// <summary>A port that keeps what the channel writes.</summary>
    public class RecordPort : cCommuPort
    {
        public ArrayList Written = new ArrayList();
        public override void Write(ArrayList Input) { Written.AddRange(Input); }
        /// <summary>
        /// Null stands for nothing received.
        /// </summary>
        public override ArrayList Read() { return null; }
    }

    public static class Ui
    {
        public static void Press(Control c)
        {
            // Calls the protected OnMouseDown directly with one left click at (1,1), with no real
            // mouse input.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(c, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
        }
    }
}
