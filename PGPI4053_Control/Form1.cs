/*
 * Drives a serial control panel for up to six paired GPI devices from one WinForms timer. Connect
 * builds two channels on the same port, one with a byte protocol for passive listening and one
 * with a 5566 command protocol, and only one is open at a time. Each tick advances a stage machine
 * (None, DetectDevices, Ask, Talk), feeds the channel for the current stage, sends scheduled polls
 * and queued user commands, and decodes replies into the shared cSetsPanel. Follow drops the stage
 * back to None, closing both ports, once the panel has not been updated within Timeout, and the
 * cycle then starts over.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using FenriLia.BrareDex;
using FenriLia.BrareDex.Objects;
using FenriLia.BrareDex.Channels;

using System.Collections;

namespace PGPI4053_Control
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Command bytes of the command protocol; a poll is just the single command byte, and
		/// Decode_5566in expects each reply to start with the same byte.
		/// </summary>
		public enum eCommands : byte
		{
			GetStatus = 0x80,
			GetVersion = 0x81,
			GetState = 0x82,
			PutState = 0x83,
			GetModeBTN = 0x84,
			PutModeBTN = 0x85,
			PutButton = 0x86,
		}
		protected enum eStage
		{
			None = 0,
			DetectDevices = 1,//CHA_GPI
			Ask = 2,          //CHA_CMD
			Talk = 3          //CHA_CMD
		}
		public Form1()
		{
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.InitializeComponent();
			this.LastCMDs = new Stack();
			// Overrides the designer's Interval; tact's period and FormMessage's schedule are
			// counted in ticks of this interval.
			timer1.Interval = 10;
			// _ProgrammStage already defaults to None, so the setter body is skipped here, which
			// matters because pTable is only created in Form1_Load.
			this.ProgrammStage = eStage.None;
		}

		Stack LastCMDs;
		bool STOP_ERROR;
		int iListenDots;
		#region Hardware
		protected string BaudRate = "38400";
		protected cSetsPanel pTable;
		protected cChannel Cha_Listen;
		protected cChannel Cha_CMD;
		#endregion
		#region States&Timers
		ConnectionState CMode;
		cChanged Change_Indicator;
		protected eStage _ProgrammStage;
		/// <summary>
		/// Its setter acts only on a real change: it restarts dtLastSwitch, enables pTable only in
		/// Talk, and on None closes whichever channels exist and clears every VisibleDev.
		/// </summary>
		protected eStage ProgrammStage
		{
			get{return _ProgrammStage;}
			set
			{
				if (_ProgrammStage != value)
				{
					_ProgrammStage = value;
					dtLastSwitch = DateTime.Now;

					if(value == eStage.Talk)
						pTable.Enabled = true;
					else
						pTable.Enabled = false;

					switch (value)
					{
						case eStage.None:
							if (Cha_CMD != null)
								Cha_CMD.ClosePort();
							if (Cha_Listen != null)
								Cha_Listen.ClosePort();

							foreach (VisibleDev dev in this.MeetingsDev)
								dev.ENull();
							break;
					}
				}
			}
		}
		protected DateTime dtLastSwitch = DateTime.Now;
		protected TimeSpan Duration_Listen = TimeSpan.FromMilliseconds(1500);
		protected TimeSpan Duration_CMD = TimeSpan.FromMilliseconds(4000);
		protected TimeSpan Timeout = TimeSpan.FromMilliseconds(1000);
		protected TimeSpan MeetTimeout = TimeSpan.FromMilliseconds(5000);
		#endregion
		#region Common info
		protected int AmountDevices;
		protected VisibleDev[] MeetingsDev;//Set in Load!
		#endregion

		/// <summary>
		/// MeetingsDev and pTable must exist before any stage change or tick work, since the stage
		/// setter, Follow and DrawLabel all read them.
		/// </summary>
		private void Form1_Load(object sender, EventArgs e)
		{
			this.AmountDevices = 6;
			this.MeetingsDev = new VisibleDev[AmountDevices];
			for (int i = 0; i < AmountDevices; i++)
				this.MeetingsDev[i] = new VisibleDev();

			this.pTable = new cSetsPanel(16);
			pTable.Location = new Point(10, panel_controls.Bottom);
			pTable.ControlChanged += new EventHandler<evControlChangedEventArgs>(pTable_ControlChanged);
			this.Controls.Add(pTable);

			this.comboBox_PORTs.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
			if (this.comboBox_PORTs.Items.Count > 0)
				this.comboBox_PORTs.SelectedIndex = 0;
			this.label_Error.Text = "Not Connected";
			Show_ButtonState();
		}
		protected int tact;
		private void timer1_Tick(object sender, EventArgs e)
		{
			// tact cycles through 0..199 at the 10 ms interval (2000 / 10). The interval must stay
			// at or below 2000 so the divisor is not zero.
			tact = (tact + 1) % (2000 / timer1.Interval);
			if (STOP_ERROR)
				return;

			// Order per tick: open or switch channels, let the active channel run, queue the poll,
			// flush user commands, then drain replies.
			if (CMode == ConnectionState.Open)
			{
				SwitchCha();
				switch (ProgrammStage)
				{
					case eStage.DetectDevices: Cha_Listen.Tick(); break;
					case eStage.Ask:
					case eStage.Talk: Cha_CMD.Tick(); break;
				}
				Request();
				PutCMDs();
				Listen();
			}
			// Follow and DrawLabel run even while disconnected, so the label and pTable.Active
			// keep updating.
			Follow();
			DrawLabel();
		}

		#region Functionals
		/// <summary>
		/// From None it opens the listen channel. In DetectDevices, dtLastSwitch is pushed forward
		/// while the panel is inactive, so the switch to Ask needs 1.5 s of continuous panel
		/// activity. Then the listen port is closed before the command port opens, because both use
		/// the same serial port.
		/// </summary>
		private void SwitchCha()
		{
			switch (ProgrammStage)
			{
				case eStage.None:
					if (Cha_Listen.OpenPort())
						ProgrammStage = eStage.DetectDevices;
					else
					{
						MessageBox.Show("The port is busy", "PGPI4053 Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						CMode = ConnectionState.Closed;
					}
					Show_ButtonState();
					break;

				case eStage.DetectDevices:
					if (pTable.Active == false)
						dtLastSwitch = DateTime.Now;

					if (DateTime.Now - dtLastSwitch > Duration_Listen)
					{
						Cha_Listen.ClosePort();
						if (Cha_CMD.OpenPort())
							ProgrammStage = eStage.Ask;
						else
						{
							MessageBox.Show("The port is busy", "PGPI4053 Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							CMode = ConnectionState.Closed;
							Show_ButtonState();
						}
						break;
					}
					break;
			}

		}
		protected void Listen()
		{
			if (CMode != ConnectionState.Open)
			{
				this.label_Error.Text = "Not Connected";
				return;
			}

			cMessage mess;
			switch (ProgrammStage)
			{
				case eStage.DetectDevices:
					mess = Cha_Listen.Get();
					while (mess != null)
					{
						Byte gpimask = mess.ToByteArray()[0];
						UpdateStatus(gpimask);
						mess = Cha_Listen.Get();
					}
					break;

				case eStage.Ask:
				case eStage.Talk:
					mess = Cha_CMD.Get();
					while (mess != null)
					{
						Decode_5566in(mess);
						mess = Cha_CMD.Get();
					}
					break;
			}
		}

		/// <summary>
		/// Each byte carries the GPI address in the high nibble and four button levels in the low
		/// nibble. Example 0xA5: addr 10 gives device (12-10)/2 = 1 and side 0 (left). Low bits
		/// 0101 mark buttons 2 and 0 as down and buttons 3 and 1 as up, because a 0 bit means
		/// pressed. addr 0 gives device 6 and is rejected; addr 13 gives RightGPI -1 and is
		/// rejected by the range test.
		/// </summary>
		protected void UpdateStatus(byte InByte)
		{
			if (ProgrammStage != eStage.DetectDevices)
				return;

			//Number device
			int addr = (InByte & 0xF0) >> 4; //1,2,...,12
			int NumberOfDevice = (12 - addr) / 2;   //0..5
			int RightGPI = (12 - addr) % 2;        //left 0, right 1
			if (NumberOfDevice < this.AmountDevices && NumberOfDevice >= 0 && RightGPI >= 0)
			{
				this.MeetingsDev[NumberOfDevice].MeetingsNumber++;
				// Status is set to Erroneous on every sighting and raised to Stable only once the
				// count passes 30.
				MeetingsDev[NumberOfDevice].Status = VisibleDev.eStableStatus.Erroneous;
                MeetingsDev[NumberOfDevice].dtLastMet = DateTime.Now;

				if(MeetingsDev[NumberOfDevice].Status == VisibleDev.eStableStatus.Erroneous
					&& MeetingsDev[NumberOfDevice].MeetingsNumber > 30)
					MeetingsDev[NumberOfDevice].Status = VisibleDev.eStableStatus.Stable;

				//State
				pTable.Address = NumberOfDevice;              
				for (int i = 0; i < 4; i++)
				{
					// Bit i maps to button 3 - i of its half, so bit 0 is the fourth button of the
					// left or right group of four.
					bool State = (InByte & (1 << i)) <= 0;
					int BtnNumber = RightGPI * 4 + (3 - i);
					pTable.Data[BtnNumber].Down = State;
				}
			}
		}
		protected void DrawLabel()
		{
			// Dots grow from 0 to 9 every ten ticks and reset after 100 ticks, giving a simple
			// progress animation.
			iListenDots = (iListenDots + 1) % 100;
			string msg = "";
			if (ProgrammStage == eStage.None)
			{
				msg += "Disconnected";
				this.label_Error.BackColor = Color.Red;
			}
			else if (pTable.Active)
			{
				switch (ProgrammStage)
				{
					case eStage.None:
						msg += "Disconnected";
						this.label_Error.BackColor = Color.Red;
						break;
					case eStage.DetectDevices:
						msg += "Listening GPIs. Please Wait";
						this.label_Error.BackColor = Color.Yellow;
						break;
					case eStage.Ask:
						msg += "Checking Protocol. One more moment please";
						this.label_Error.BackColor = Color.Yellow;
						break;
					case eStage.Talk:
						msg += "All's Ok. Please configure";
						this.label_Error.BackColor = Color.LawnGreen;
						break;
				}
			}
			else
			{
				msg += "No Device";
				this.label_Error.BackColor = SystemColors.ButtonFace;
			}
			for (int i = 0; i < iListenDots / 10; i++)
				msg += ".";

			label_Error.Text = msg;
		}
		#endregion
		#region Commands Formation
		/// <summary>
		/// Strips the command byte and decodes the payload. GetState: one byte sets buttons 0..7
		/// from its bits (1 = down); otherwise the first byte is a block count followed by one byte
		/// per block of eight. GetModeBTN: first byte is the address, then either 8 mode bytes or a
		/// block count and 8 bytes per block. Each mode byte splits into Fixed (high nibble
		/// nonzero) and Group (low nibble), e.g. 0x13 gives Fixed, group 3.
		/// </summary>
		protected void Decode_5566in(cMessage mess)
		{
			ArrayList cut = new ArrayList();
			cut.AddRange(mess.ToByteArray());
			Byte comm = (byte)cut[0];
			cut.Remove(comm);
			switch (comm)
			{
				#region Gets
				case (byte)eCommands.GetStatus:
					break;
				case (byte)eCommands.GetVersion:
					break;
				case (byte)eCommands.GetState:
					if (cut.Count == 1)//Single system
					{
						for (int i = 0; i < 8; i++)
							this.pTable.Data[i].Down = ((byte)cut[0] & (1 << i)) > 0;
					}
					else
					{
						for (int i = 0; i < (byte)cut[0]; i++)
							for (int j = 0; j < 8; j++)
								this.pTable.Data[i * 8 + j].Down = ((byte)cut[1 + i] & (1 << j)) > 0;
					}
					break;
				case (byte)eCommands.GetModeBTN:
					pTable.Address = (byte)cut[0];
					if (cut.Count == 9)
					{
						for (int i = 1; i < cut.Count; i++)
						{
							pTable.Data[i - 1].Fixed = ((byte)cut[i] & 0xF0) != 0x0;
							pTable.Data[i - 1].Group = (byte)cut[i] & 0x0F;
						}
						// A complete GetModeBTN reply is what confirms the protocol and moves Ask
						// to Talk.
						if (ProgrammStage == eStage.Ask)
							ProgrammStage = eStage.Talk;
					}
					else
					{
						for (int i = 0; i < (byte)cut[1]; i++)
							for (int j = 0; j < 8; j++)
							{
								this.pTable.Data[i * 8 + j].Fixed = ((byte)cut[2 + i * 8 + j] & 0xF0) != 0x0;
								this.pTable.Data[i * 8 + j].Group = (byte)cut[2 + i * 8 + j] & 0x0F;
							}
						if (ProgrammStage == eStage.Ask)
							ProgrammStage = eStage.Talk;
					}
					break;
				#endregion
			}
		}

		protected void Request()
		{
			if (ProgrammStage == eStage.Talk || ProgrammStage == eStage.Ask)
			{
				cMessage mess = FormMessage();
				if (mess != null)
					Cha_CMD.Put(mess);
			}
		}
		protected void PutCMDs()
		{
			// Queued commands go out on even ticks only, oldest first: all of them, or those from the
			// latest PutState on.
			if (ProgrammStage == eStage.Talk && tact % 2 == 0)
			{
				if (LastCMDs.Count > 0)
				{
					Stack full = new Stack();
					// Example: pushes A, B, C pop as C, B, A into full, which then pops A, B, C to
					// the channel.
					cMessage mess = (cMessage)this.LastCMDs.Pop();
					full.Push(mess);
					if (mess.ToByteArray()[0] != (byte)eCommands.PutState)
					{
						while (this.LastCMDs.Count > 0)
						{
							mess = (cMessage)LastCMDs.Pop();
							full.Push(mess);
							if (mess.ToByteArray()[0] == (byte)eCommands.PutState)
							{
								break;
							}
						}
					}
					while (full.Count > 0)
						Cha_CMD.Put((cMessage)full.Pop());
				}
			}
		}
		/// <summary>
		/// Per 200-tick cycle: GetVersion at tact 1, GetStatus at 5, GetModeBTN at 9, and GetState
		/// whenever tact % 20 is 19, which never collides with the others. Other ticks send
		/// nothing.
		/// </summary>
		protected cMessage FormMessage()
		{
			if ((tact % 20) == 19)
				return new cMessage(new byte[] { (byte)eCommands.GetState });
			switch (tact)
			{
				case 1:
					return new cMessage(new byte[] { (byte)eCommands.GetVersion });
				case 5:
					return new cMessage(new byte[] { (byte)eCommands.GetStatus });
				case 9:
					return new cMessage(new byte[] { (byte)eCommands.GetModeBTN });
			}
			return null;
		}
		#endregion

		/// <summary>
		/// User edits are queued only while connected and in Talk, and only when the sender's Tag
		/// is not FromDevice. The Tag is then set to FromDevice, so the same control queues nothing
		/// more until its Tag changes.
		/// </summary>
		private void pTable_ControlChanged(object sender, evControlChangedEventArgs e)
		{
			if (this.CMode == ConnectionState.Open && ProgrammStage == eStage.Talk)
				if ((eDataFrom)(sender as Control).Tag != eDataFrom.FromDevice)
				{
					switch (e.What)
					{
						case evControlChangedEventArgs.WhichControl.Address:
							this.LastCMDs.Push(new cMessage(FormCMD(eCommands.PutModeBTN, sender, e)));
							break;
						case evControlChangedEventArgs.WhichControl.Fixed:
							this.LastCMDs.Push(new cMessage(FormCMD(eCommands.PutModeBTN, sender, e)));
							break;
						case evControlChangedEventArgs.WhichControl.Group:
							this.LastCMDs.Push(new cMessage(FormCMD(eCommands.PutModeBTN, sender, e)));
							break;
						case evControlChangedEventArgs.WhichControl.State:
							this.LastCMDs.Push(new cMessage(FormCMD(eCommands.PutButton, sender, e)));
							break;
					}
					(sender as Control).Tag = eDataFrom.FromDevice;
				}
		}
		/// <summary>
		/// PutModeBTN is 0x85, the address, a block count when there are more than 8 entries, then
		/// one byte per entry of (Fixed &lt;&lt; 4) | (Group &amp; 0x0F); for example Fixed with
		/// group 5 gives 0x15. PutButton is 0x86, the optional block count, then one byte per full
		/// block of eight with only the sender's bit set. A sender at Data[10] yields 0x00 for
		/// block 0 and 0x04 for block 1.
		/// </summary>
		private byte[] FormCMD(Form1.eCommands CMD, object sender, evControlChangedEventArgs e)
		{
			ArrayList array = new ArrayList();
			byte Block;
			switch (CMD)
			{
				case eCommands.PutModeBTN:
					{
						array.Add((byte)eCommands.PutModeBTN);
						array.Add((byte)this.pTable.Address);

						if (this.pTable.Data.Length > 8)
							array.Add((byte)(this.pTable.Data.Length / 8));

						for (int i = 0; i < this.pTable.Data.Length; i++)
						{
							Block = 0;
							Block += (byte)((pTable.Data[i].Fixed ? 1 : 0) << 4);
							Block += (byte)(0x0F & pTable.Data[i].Group);
							array.Add(Block);
						}
					}
					break;
				case eCommands.PutButton:
					{
						array.Add((byte)eCommands.PutButton);
						if (this.pTable.Data.Length > 8)
							array.Add((byte)(this.pTable.Data.Length / 8));

						// Integer division means entries past the last full block of eight get no
						// byte.
						for (int block = 0; block < this.pTable.Data.Length / 8; block++)
						{
							Block = 0;
							for (int sh = 0; sh < 8; sh++)
								if (sender.Equals(this.pTable.Data[block * 8 + sh]))
								{
									Block = (byte)(1 << sh);
									break;
								}
							array.Add(Block);
						}
					}
					break;
			}
			return (byte[])array.ToArray(typeof(byte));
		}

		protected void Follow()
		{
			// The panel counts as active only while connected and updated within the last second.
			// In Ask or Talk, losing it resets to None, which closes the ports, and the next tick
			// restarts detection.
			this.pTable.Active = ProgrammStage != eStage.None && DateTime.Now - pTable.dtLastUpdated <= Timeout;
			if (!this.pTable.Active)
				if (ProgrammStage == eStage.Talk || ProgrammStage == eStage.Ask)
					ProgrammStage = eStage.None;
		}

		private void Form1_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					Close();
					break;
			}
		}

		/// <summary>
		/// Both channels share the selected port, with different protocols and log files. The
		/// listen port is opened and closed once as a busy check, and SwitchCha reopens it on the
		/// next tick.
		/// </summary>
		private void button_Connect_Click(object sender, EventArgs e)
		{
			if (this.CMode == ConnectionState.Closed)
			{
				if (this.comboBox_PORTs.SelectedItem == null)
					return;

				this.Cha_Listen = new cChannel(new cCommuPort_RS232(new string[]{ this.comboBox_PORTs.SelectedItem.ToString (), this.BaudRate }), 
					new cProtocolFund_Byte());

				this.Cha_CMD = new cChannel(new cCommuPort_RS232(new string[]{ this.comboBox_PORTs.SelectedItem.ToString(), this.BaudRate }),
					new cProtocolFund_5566());

                Cha_CMD.ToFileName = "Cha_CMD.log";
                Cha_Listen.ToFileName = "Cha_Listen.log";
				if (Cha_Listen.OpenPort())
				{
					Cha_Listen.ClosePort();

					CMode = ConnectionState.Open;
					ProgrammStage = eStage.None;
				}
				else
				{
					MessageBox.Show("The port is busy",
						"PGPI4053 Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				Show_ButtonState();
			}
		}

		/// <summary>
		/// Closing the ports here also covers the case where the stage is already None, where the
		/// setter would do nothing. Meeting counters are reset so Stable must be earned again.
		/// </summary>
		private void button_Disconnect_Click(object sender, EventArgs e)
		{
			if (CMode == ConnectionState.Open)
			{
				Cha_Listen.ClosePort();
				Cha_CMD.ClosePort();

				CMode = ConnectionState.Closed;
				ProgrammStage = eStage.None;

				Show_ButtonState();

				for (int i = 0; i < MeetingsDev.Length; i++)
				{
					MeetingsDev[i].Status = VisibleDev.eStableStatus.None;
					MeetingsDev[i].MeetingsNumber = 0;
				}
			}
		}

		/// <summary>
		/// Keeps the port selector and Connect usable only while closed, and focuses whichever
		/// button is enabled.
		/// </summary>
		protected void Show_ButtonState()
		{
			if (CMode == ConnectionState.Closed)
			{
				this.comboBox_PORTs.Enabled = true;
				this.button_Connect.Enabled = true;

				this.button_Disconnect.Enabled = false;

				this.button_Connect.Focus();
			}
			else
			{
				this.comboBox_PORTs.Enabled = false;
				this.button_Connect.Enabled = false;

				this.button_Disconnect.Enabled = true;

				this.button_Disconnect.Focus();
			}
		}

		private void numericUpDown1_ValueChanged(object sender, EventArgs e)
		{

		}


	}
}
