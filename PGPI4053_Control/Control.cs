/*
 * Builds a grid of clickable lamp panels, NDevices rows by NButtons columns, each row led by a
 * numbered label, and wraps each panel in a cLampData. The cLampPanel constructor creates and
 * places every panel, storing it in aLamps and its wrapper in Data, both indexed [row, column].
 * Assigning Down through a wrapper stamps LastEdited and turns its panel's Enabled on.
 */
using System;
using System.Windows.Forms;
using FenriLia.BrareDex.Controls;

namespace PGPI4053_Control
{
    public class cLampData
    {
        public DateTime LastEdited;
        FenriLia.BrareDex.Controls.cClickPanel Origin;
        public bool Enabled
        {
            set 
            {
                Origin.EnableClck = value;
            }
            get
            {
                return Origin.EnableClck;
            }
        }
        public bool Down
        {
            set
            {
                if (Origin.Down != value)
                    Origin.Down = value;
                // The timestamp is refreshed on every assignment, even when Down already held the
                // value.
                LastEdited = DateTime.Now;

                // Any Down assignment leaves the panel enabled, whatever Enabled was before.
                if (!Enabled)
                    Enabled = true;
            }
            get
            { 
                return Origin.Down; 
            }
        }

        public cLampData(cClickPanel _Origin)
        {
            Origin = _Origin;
        }
    }

    public class cLampPanel : Panel
    {
        public cLampData[,] Data;
        protected cClickPanel[,] aLamps;
        protected int NButtons = 8, NDevices = 6;
        protected int bWidth = 50, bHeight = 50;

        public int Amount_Buttons { get { return NButtons; } }
        public int Amount_Devices { get { return NDevices; } }

        public cLampPanel()
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            int x = 0, y = 0;
            int xx = x, yy = y;
            aLamps = new cClickPanel[NDevices, NButtons];
            Data = new cLampData[NDevices, NButtons];
            
            for (int i = 0; i < NDevices; i++)
            {
                xx = x;
                cLabeledPanel DeviceIndex;
                DeviceIndex = new cLabeledPanel((i + 1).ToString());
                // The row label is half a button wide, and the buttons start at its right edge.
                DeviceIndex.PutTo(this, xx, yy, bWidth / 2, bHeight);
                DeviceIndex.BorderStyle = BorderStyle.FixedSingle;
                DeviceIndex.AlignHor = eCellAlign_H.Right;
                xx = DeviceIndex.Right;

                for (int j = 0; j < NButtons; j++)
                {                    
                    cClickPanel Button;
                    Button = new cClickPanel(false);
                    
                    Data[i, j] = new cLampData(Button);
                    Button.PutTo(this, xx, yy, bWidth, bHeight);
                    // Captions count across rows, so row index 1, column index 2 gives 2 + 1 + 8 =
                    // 11, "GPI11".
                    Button.Caption = "GPI" + (j + 1 + i * 8).ToString();
                    Button.TFont = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Regular);
                    xx += Button.Width;
                    // After the last column the next row moves down one button height, and xx is
                    // reset to the left edge at the next row's start.
                    if (j >= NButtons - 1)
                        yy += Button.Height;
                    aLamps[i, j] = Button;
                }
            }
        }
    }

}
