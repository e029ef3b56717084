using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FenriLia.BrareDex.Channels;
using FenriLia.BrareDex.Objects;
using Xunit;

namespace Tests
{
    /// <summary>The stand-in PGPI device of stubs/ on a pseudo-terminal linked at Link.</summary>
    public class Device : IDisposable
    {
        /// <summary>
        /// Every test opens this same path, which is one reason test parallelization is switched
        /// off for the assembly.
        /// </summary>
        public const string Link = "/dev/ttyUSB7";
        /// <summary>
        /// Filled from the output reader's thread, so it is read under a lock on itself, as Heard
        /// does.
        /// </summary>
        public List<string> Lines = new List<string>();
        Process Proc;

        public Device()
        {
            string stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/pgpi_device.py");
            // The -u flag keeps Python's output unbuffered, so each stub line reaches
            // OutputDataReceived as soon as it is printed.
            Proc = Process.Start(new ProcessStartInfo("python3", "-u " + stub + " " + Link) { UseShellExecute = false, RedirectStandardOutput = true });
            // Runs on a thread-pool thread. A null Data marks the end of output and is not stored.
            Proc.OutputDataReceived += (s, e) => { lock (Lines) if (e.Data != null) Lines.Add(e.Data); };
            Proc.BeginOutputReadLine();
            // The first printed line is taken as the sign that the stub is up and the link exists.
            Assert.True(Wait(() => Lines.Count > 0), "the stand-in did not start");
        }

        public bool Heard(string prefix) { lock (Lines) return Lines.Exists(l => l.StartsWith(prefix)); }

        /// <summary>
        /// Sends the signal through the kill command: STOP freezes the stub without closing the
        /// link, and CONT resumes it. The call waits for kill to finish, so the signal is sent
        /// before the next step.
        /// </summary>
        public void Signal(string sig) { Process.Start("kill", "-" + sig + " " + Proc.Id).WaitForExit(); }

        /// <summary>
        /// Calls done every 10 ms until it returns true or ms milliseconds pass. DoEvents on each
        /// pass lets form timers, clicks and port events run on this thread.
        /// </summary>
        public static bool Wait(Func<bool> done, int ms = 10000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(10))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }

        public void Dispose()
        {
            // A stopped process does not act on TERM until it is continued, so CONT comes first
            // for tests that leave the stub paused.
            Signal("CONT");
            Signal("TERM");
            // Gives the stub five seconds to exit and goes on whether or not it has.
            Proc.WaitForExit(5000);
        }
    }

    public class DeviceTests
    {
        [Fact]
        public void Rs232PortOpensWritesReadsAndEchoesInTestMode()
        {
            using (Device dev = new Device())
            {
                cCommuPort_RS232 port = new cCommuPort_RS232();
                // A path with no device behind it must make Open return false rather than throw.
                Assert.False(port.Open("/dev/ttyUSB-none", "38400"));
                Assert.True(port.Open(Device.Link, "38400"));
                // A hand-built 5566 frame: start bytes 5,5, two size bytes for the one-byte
                // payload 0x84, two check bytes, and the end bytes 6,6.
                port.Write(new ArrayList(new byte[] { 5, 5, 0x81, 0x80, 0x84, 0xFB, 0xFC, 6, 6 }));
                ArrayList read = new ArrayList();
                // Read returns null when nothing has arrived, so chunks are gathered until the
                // answer holds 0xCF.
                Assert.True(Device.Wait(() => { ArrayList r = port.Read(); if (r != null) read.AddRange(r); return read.Contains((byte)0xCF); }));
                Assert.True(Device.Wait(() => dev.Heard("84")));

                // The stub is paused so it cannot answer the bytes written below.
                dev.Signal("STOP");
                Thread.Sleep(100);
                Assert.True(port.Open(Device.Link, "38400", "TeSt"));
                // Drains whatever is left from the earlier exchange, so the next Read sees only
                // this write.
                while (port.Read() != null) { }
                port.Write(new ArrayList(new byte[] { 1, 2, 3 }));
                // In this mode, writing 1,2,3 is expected to read back 1 and 3.
                Assert.Equal(new ArrayList(new byte[] { 1, 3 }), port.Read());
                Assert.True(port.Close());
            }
        }

        [Fact]
        public void ComChannelsGetRepliesAndGpiBytes()
        {
            using (Device dev = new Device())
            {
                cChanel_COM5566 cmd = new cChanel_COM5566();
                // Init comes before OpenPort here, and both must succeed.
                Assert.True(cmd.Init(Device.Link, "38400"));
                Assert.True(cmd.OpenPort());
                cmd.Put(new cMessage(new byte[] { 0x84 }));
                cMessage reply = null;
                // Each Tick moves queued messages out to the port and decoded frames into the
                // channel's input queue, so Get sees the reply only after some ticks.
                Assert.True(Device.Wait(() => { cmd.Tick(); return (reply = cmd.Get()) != null; }));
                // The expected answer is 19 bytes: the command byte 0x84, address 0, the byte 2,
                // then sixteen zero settings.
                byte[] modes = new byte[19];
                modes[0] = 0x84; modes[2] = 2;
                Assert.Equal(modes, reply.ToByteArray());
                cmd.ClosePort();

                // Both GPI channel kinds run on the same link in turn, and each is closed before
                // the next opens it.
                foreach (cChannel gpi in new cChannel[] { new cChanel_COMByte(), new cChanel_COM() })
                {
                    gpi.Init(Device.Link, "38400");
                    Assert.True(gpi.OpenPort());
                    cMessage m = null;
                    Assert.True(Device.Wait(() => { gpi.Tick(); return (m = gpi.Get()) != null; }));
                    // Either of these two bytes passes.
                    Assert.Contains(m.ToByteArray()[0], new byte[] { 0xBF, 0xCF });
                    gpi.ClosePort();
                }
            }
        }

        [Fact]
        public void WindowTalksToTheDeviceAndLosesIt()
        {
            using (Device dev = new Device())
            using (TestForm f = new TestForm())
            {
                f.Show();
                // label_Error carries the status text that the rest of the test waits on.
                Control label = f.Part("label_Error");
                ((ComboBox)f.Part("comboBox_PORTs")).SelectedItem = Device.Link;
                ((Button)f.Part("button_Connect")).PerformClick();
                // Connecting first listens for GPI bytes and then reaches the ready state.
                Assert.True(Device.Wait(() => label.Text.StartsWith("Listening GPIs. Please Wait")));
                Assert.True(Device.Wait(() => label.Text.StartsWith("All's Ok. Please configure")), label.Text);
                // By then the window has sent commands that the stub logs as lines starting 81,
                // 80, 84 and 82.
                Assert.True(Device.Wait(() => dev.Heard("81") && dev.Heard("80") && dev.Heard("84") && dev.Heard("82")));

                // Controls[0] of a settings block is its click panel. Pressing lamp 9 sets bit 1
                // of the second mask byte, which gives 86 02 00 02.
                Ui.Press(f.Panel.Data[9].Controls[0]);
                Assert.True(Device.Wait(() => f.Panel.Data[9].Down));
                Assert.True(Device.Wait(() => dev.Heard("86 02 00 02")));
                ((CheckBox)f.Panel.Data[0].Controls[1]).Checked = true;
                // Ticking lamp 0's check box sends a mode command for address 0, with 0x10 as lamp
                // 0's setting.
                Assert.True(Device.Wait(() => dev.Heard("85 00 02 10 00")));

                // Pausing the stub makes the window report the device as lost, and resuming brings
                // it back without a new connect.
                dev.Signal("STOP");
                Assert.True(Device.Wait(() => label.Text.StartsWith("No Device")), label.Text);
                dev.Signal("CONT");
                Assert.True(Device.Wait(() => label.Text.StartsWith("All's Ok")), label.Text);

                ((Button)f.Part("button_Disconnect")).PerformClick();
                // Disconnect must reset the status text and enable Connect again.
                Assert.True(Device.Wait(() => label.Text.StartsWith("Disconnected")));
                Assert.True(f.Part("button_Connect").Enabled);
            }
        }
    }
}
