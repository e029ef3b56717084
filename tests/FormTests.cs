/*
 * Checks the main window's logic with no device attached: its start state and Esc, how a GPI byte
 * sets the address and lamps, how mode and state replies fill the panel, and which commands user
 * changes produce. Replies and GPI bytes are fed straight into the form's handlers through
 * TestForm. Outgoing bytes are caught by a RecordPort under the unframed protocol, so they can be
 * compared as raw bytes.
 */
using System.Windows.Forms;
using FenriLia.BrareDex.Objects;
using PGPI4053_Control;
using Xunit;

namespace Tests
{
    public class FormTests
    {
        [Fact]
        public void WindowStartsDisconnectedWithSixteenButtonsAndEscCloses()
        {
            using (TestForm f = new TestForm())
            {
                // There is one settings block per GPI, sixteen in all, and the panel stays
                // disabled until a mode reply arrives.
                Assert.Equal(16, f.Panel.Data.Length);
                Assert.False(f.Panel.Enabled);
                Assert.Equal("Not Connected", f.Part("label_Error").Text);
                Assert.True(f.Part("button_Connect").Enabled);
                Assert.False(f.Part("button_Disconnect").Enabled);

                f.Show();
                ((ComboBox)f.Part("comboBox_PORTs")).SelectedIndex = -1;
                ((Button)f.Part("button_Connect")).PerformClick();
                // With no port selected, Connect must not move the window to the connected state.
                Assert.False(f.Part("button_Disconnect").Enabled);

                bool closed = false;
                f.FormClosed += delegate { closed = true; };
                // Esc alone closes the window.
                f.Key(Keys.Escape);
                Assert.True(closed);
            }
        }

        [Fact]
        public void GpiByteSetsAddressAndLamps()
        {
            using (TestForm f = new TestForm())
            {
                // The stage is set directly, so the bytes are handled as they are during device
                // detection.
                f.Stage = TestForm.eStage.DetectDevices;
                f.Gpi(0xA5); // address 10: device 1, left buttons, bits 1 and 3 cleared
                Assert.Equal(1, f.Panel.Address);
                // The assertions tie each cleared low bit to a lamp that is down, with bit 3 on
                // the first lamp of the half. 0xA5 ends in 0101, so lamps 0 and 2 are down.
                Assert.Equal(new[] { true, false, true, false, false }, new[] { f.Panel.Data[0].Down, f.Panel.Data[1].Down, f.Panel.Data[2].Down, f.Panel.Data[3].Down, f.Panel.Data[4].Down });
                f.Gpi(0xD0); // address 13 and 0 name no device
                f.Gpi(0x00);
                // Bytes that name no device leave the address as it was.
                Assert.Equal(1, f.Panel.Address);
                f.Gpi(0xB6); // address 11: device 0, right buttons, bits 0 and 3 cleared
                Assert.Equal(0, f.Panel.Address);
                // 0xB6 ends in 0110, so on the right half lamps 4 and 7 go down and lamp 5 stays
                // up.
                Assert.True(f.Panel.Data[4].Down && f.Panel.Data[7].Down && !f.Panel.Data[5].Down);
            }
        }

        [Fact]
        public void ModeReplyFillsSettingsAndMovesAskToTalk()
        {
            using (TestForm f = new TestForm())
            {
                // Ask is the stage in which a mode reply is expected.
                f.Stage = TestForm.eStage.Ask;
                byte[] reply = new byte[19];
                // A 19-byte reply holds the command byte, the address, the byte 2 and sixteen
                // settings. In each setting, 0x10 marks Fixed and the low nibble gives the group,
                // so 0x13 is fixed with group 3 and 0x0F is free with group 15.
                reply[0] = 0x84; reply[1] = 3; reply[2] = 2; reply[3 + 5] = 0x13; reply[3 + 15] = 0x0F;
                f.Reply(reply);
                Assert.Equal(TestForm.eStage.Talk, f.Stage);
                Assert.True(f.Panel.Enabled);
                Assert.Equal(3, f.Panel.Address);
                Assert.True(f.Panel.Data[5].Fixed);
                Assert.Equal(3, f.Panel.Data[5].Group);
                Assert.False(f.Panel.Data[15].Fixed);
                Assert.Equal(15, f.Panel.Data[15].Group);

                f.Stage = TestForm.eStage.Ask;
                // A ten-byte reply is read with its settings starting at the third byte. The 0x10
                // there fixes lamp 0, and the 0x02 in the last byte gives lamp 7 group 2.
                f.Reply(0x84, 4, 0x10, 0, 0, 0, 0, 0, 0, 0x02);
                Assert.Equal(TestForm.eStage.Talk, f.Stage);
                Assert.True(f.Panel.Data[0].Fixed);
                Assert.Equal(2, f.Panel.Data[7].Group);
            }
        }

        [Fact]
        public void StateReplySetsLamps()
        {
            using (TestForm f = new TestForm())
            {
                // Two mask bytes, with bit n of the pair for lamp n: 0x01 lights lamp 0 and 0x80
                // lights lamp 15.
                f.Reply(0x82, 2, 0x01, 0x80);
                for (int i = 0; i < 16; i++)
                    Assert.Equal(i == 0 || i == 15, f.Panel.Data[i].Down);
                // A two-byte reply reads its second byte as the mask: 0x06 lights lamps 1 and 2
                // and clears lamp 0.
                f.Reply(0x82, 0x06);
                Assert.True(!f.Panel.Data[0].Down && f.Panel.Data[1].Down && f.Panel.Data[2].Down);
            }
        }

        [Fact]
        public void UserChangesBecomePutModeAndPutButton()
        {
            using (TestForm f = new TestForm())
            {
                // Marks the connection open, then sets Talk, address 3 and lamp 1's group before
                // the first send.
                f.Open();
                f.Stage = TestForm.eStage.Talk;
                f.Panel.Address = 3;
                f.Panel.Data[1].Group = 4;
                RecordPort port = new RecordPort();
                cChannel cmd = new cChannel(port, new cProtocolFund());
                f.Send(cmd);
                // Setting a group directly does not count as a user change, so nothing is sent.
                Assert.Empty(port.Written);

                ((CheckBox)f.Panel.Data[2].Controls[1]).Checked = true;
                f.Send(cmd);
                // Ticking lamp 2's check box sends the whole mode block: 0x85, address 3, the byte
                // 2, then every setting, with lamp 1 at group 4 and lamp 2 at 0x10.
                byte[] mode = new byte[19];
                mode[0] = 0x85; mode[1] = 3; mode[2] = 2; mode[3 + 1] = 0x04; mode[3 + 2] = 0x10;
                Assert.Equal(mode, port.Written.ToArray(typeof(byte)));
                // After the send, lamp 2's tag marks its data as coming from the device.
                Assert.Equal(eDataFrom.FromDevice, f.Panel.Data[2].Tag);

                port.Written.Clear();
                // Pressing lamp 10 sends 0x86, the byte 2 and a two-byte mask with bit 2 of the
                // second byte set.
                Ui.Press(f.Panel.Data[10].Controls[0]);
                f.Send(cmd);
                Assert.Equal(new byte[] { 0x86, 2, 0x00, 0x04 }, port.Written.ToArray(typeof(byte)));
            }
        }
    }
}
