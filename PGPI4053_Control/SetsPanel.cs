/*
 * Builds the settings panel for one device: an address box above a grid of per-button panels, each
 * holding a lamp, a Fixed box and a group number. Every edit, by the user or by the form, goes
 * through cSetsPanel.Changed, which raises ControlChanged. The form writes values through
 * FromDevice, which raises a flag for the length of the write so that the change handlers can tag
 * the sender FromDevice rather than FromUser. Each setter also stamps an edit time, and
 * dtLastUpdated reports the newest one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenriLia.BrareDex.Controls;

namespace PGPI4053_Control
{
    public class cChanged
    {
    }

    public class VisibleDev
    {
        public enum eStableStatus { None, Erroneous, Stable }

        public int MeetingsNumber;
        public eStableStatus Status;
        public DateTime dtLastMet;

        /// <summary>
        /// Clears the status and the meeting count; dtLastMet keeps its previous value.
        /// </summary>
        public void ENull()
        {
            Status = eStableStatus.None;
            MeetingsNumber = 0;
        }
    }

    public enum eDataFrom { FromDevice, FromUser }

    public class evControlChangedEventArgs : EventArgs
    {
        public enum WhichControl { Address, Fixed, Group, State }

        public WhichControl What;

        public evControlChangedEventArgs(WhichControl _What)
        {
            What = _What;
        }
    }

    /// <summary>
    /// The settings of one button: its lamp (Down), Fixed and Group. A change raises ControlChanged
    /// with this as the sender; the Tag tells whether the user or the form made it.
    /// </summary>
    public class cSetsData : Panel
    {
        public DateTime LastEdited;
        protected cSetsPanel Owner;
        protected cClickPanel Lamp;
        protected CheckBox cbFixed;
        protected NumericUpDown nGroup;

        public cSetsData(cSetsPanel _Owner, int Number)
        {
            Owner = _Owner;
            // Starts as FromDevice, so the tag reads FromDevice until the first change sets it.
            Tag = eDataFrom.FromDevice;
            Size = new Size(50, 95);

            Lamp = new cClickPanel(false);
            Lamp.PutTo(this, 0, 0);
            Lamp.Caption = "GPI" + Number.ToString();
            Lamp.TFont = new Font("Arial", 8, FontStyle.Regular);
            // All three controls report through the owner with this panel as sender, so listeners
            // receive the cSetsData and not the inner control.
            Lamp.evClick += delegate { Owner.Changed(this, evControlChangedEventArgs.WhichControl.State); };

            cbFixed = new CheckBox();
            cbFixed.Text = "Fixed";
            cbFixed.Bounds = new Rectangle(0, 50, 50, 20);
            cbFixed.CheckedChanged += delegate { Owner.Changed(this, evControlChangedEventArgs.WhichControl.Fixed); };
            Controls.Add(cbFixed);

            nGroup = new NumericUpDown();
            // Group runs from 0 to 15, because the minimum is left at its default; setting Group
            // outside that range throws.
            nGroup.Maximum = 15;
            nGroup.Bounds = new Rectangle(0, 72, 50, 20);
            nGroup.ValueChanged += delegate { Owner.Changed(this, evControlChangedEventArgs.WhichControl.Group); };
            Controls.Add(nGroup);
        }

        public bool Down
        {
            get { return Lamp.Down; }
            // LastEdited is stamped on every set, even when the value does not change.
            set { Lamp.Down = value; LastEdited = DateTime.Now; }
        }

        public bool Fixed
        {
            get { return cbFixed.Checked; }
            // Wrapped in FromDevice so the CheckedChanged it raises tags this panel FromDevice; if
            // the value is the same, no event fires, but LastEdited is still stamped.
            set { Owner.FromDevice(delegate { cbFixed.Checked = value; }); LastEdited = DateTime.Now; }
        }

        public int Group
        {
            get { return (int)nGroup.Value; }
            set { Owner.FromDevice(delegate { nGroup.Value = value; }); LastEdited = DateTime.Now; }
        }
    }

    /// <summary>
    /// The settings panel of one device: its address and one cSetsData per button, eight to a row.
    /// </summary>
    public class cSetsPanel : Panel
    {
        public cSetsData[] Data;
        public bool Active;
        protected NumericUpDown nAddress;
        protected DateTime AddressEdited;
        protected bool SetByForm;

        public event EventHandler<evControlChangedEventArgs> ControlChanged;

        public cSetsPanel(int buttons)
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Disabled until the device talks; the form enables it in stage Talk.
            Enabled = false;

            cLabeledPanel AddressLabel = new cLabeledPanel("Address");
            AddressLabel.PutTo(this, 0, 0, 60, 22);
            AddressLabel.TFont = new Font("Arial", 8, FontStyle.Regular);
            nAddress = new NumericUpDown();
            nAddress.Maximum = 255;
            nAddress.Tag = eDataFrom.FromDevice;
            nAddress.Bounds = new Rectangle(AddressLabel.Right, 0, 50, 22);
            // Unlike the buttons, the address reports with nAddress itself as sender, so it is
            // nAddress's Tag that Changed sets.
            nAddress.ValueChanged += delegate { Changed(nAddress, evControlChangedEventArgs.WhichControl.Address); };
            Controls.Add(nAddress);

            Data = new cSetsData[buttons];
            for (int i = 0; i < buttons; i++)
            {
                Data[i] = new cSetsData(this, i + 1);
                // Eight per row under the address box: index 9 lands in column 1, row 1, at x = 50
                // and y = nAddress.Bottom + 95.
                Data[i].Location = new Point((i % 8) * Data[i].Width, nAddress.Bottom + (i / 8) * Data[i].Height);
                Controls.Add(Data[i]);
            }
        }

        public int Address
        {
            get { return (int)nAddress.Value; }
            set { FromDevice(delegate { nAddress.Value = value; }); AddressEdited = DateTime.Now; }
        }

        /// <summary>
        /// The last time the form set Down, Fixed, Group or Address.
        /// </summary>
        public DateTime dtLastUpdated
        {
            get
            {
                // Starts from AddressEdited, which is DateTime.MinValue until Address is first
                // set, and keeps the latest LastEdited found.
                DateTime Last = AddressEdited;
                foreach (cSetsData d in Data)
                    if (d.LastEdited > Last)
                        Last = d.LastEdited;
                return Last;
            }
        }

        internal void FromDevice(MethodInvoker Set)
        {
            // Changed reads this flag while Set runs, since the control's change event fires
            // inside the assignment; finally clears it even if Set throws, for example on an
            // out-of-range NumericUpDown value.
            SetByForm = true;
            try { Set(); }
            finally { SetByForm = false; }
        }

        internal void Changed(Control sender, evControlChangedEventArgs.WhichControl What)
        {
            // Any change made outside FromDevice, such as a click or a typed value, is taken as
            // coming from the user.
            sender.Tag = SetByForm ? eDataFrom.FromDevice : eDataFrom.FromUser;
            if (ControlChanged != null)
                ControlChanged(sender, new evControlChangedEventArgs(What));
        }
    }
}
