/*
 * Tests the custom panels on their own: caption alignment of the labeled panel, toggle and push
 * behaviour and colours of the click panel, and the layout and state of the lamp grid. Mouse
 * presses go through Ui.Press. Panels are placed on a plain Form that is shown, so their sizes
 * come from a real layout.
 */
using System.Drawing;
using System.Windows.Forms;
using FenriLia.BrareDex.Controls;
using PGPI4053_Control;
using Xunit;

namespace Tests
{
    public class PanelTests
    {
        [Fact]
        public void LabeledPanelAlignsItsCaption()
        {
            using (Form f = new Form())
            {
                cLabeledPanel p = new cLabeledPanel("Caption");
                // PutTo sets the parent and the bounds in one call.
                p.PutTo(f, 5, 6, 100, 50);
                p.TFont = new Font("Arial", 8);
                f.Show();
                // Right and Bottom put the label against the far edges, inside the margin: Left =
                // 100 - Margin.Right - label width.
                p.AlignHor = eCellAlign_H.Right;
                p.AlignVert = eCellAlign_V.Bottom;
                Control label = p.Controls[0];
                Assert.Same(f, p.Parent);
                Assert.Equal(new Rectangle(5, 6, 100, 50), p.Bounds);
                Assert.Equal("Caption", label.Text);
                Assert.Equal(100 - p.Margin.Right - label.Width, label.Left);
                Assert.Equal(50 - p.Margin.Bottom - label.Height, label.Top);
                p.AlignHor = eCellAlign_H.Left;
                Assert.Equal(p.Margin.Left, label.Left);
            }
        }

        [Fact]
        public void ClickPanelTogglesOrPushesAndColours()
        {
            using (Form f = new Form())
            {
                // Passing true makes a toggle panel. The default panel does not stay down after a
                // press.
                cClickPanel toggle = new cClickPanel(true), push = new cClickPanel();
                toggle.PutTo(f, 0, 0);
                push.PutTo(f, 60, 0);
                f.Show();
                int clicks = 0;
                // Only the toggle's clicks are counted, so pressing the push panel adds nothing.
                toggle.evClick += delegate { clicks++; };
                Ui.Press(toggle);
                Assert.True(toggle.Down);
                Assert.Equal(Color.LawnGreen, toggle.BackColor);
                Ui.Press(toggle);
                Assert.False(toggle.Down);
                Assert.Equal(Color.White, toggle.BackColor);
                Ui.Press(push);
                Assert.False(push.Down);
                Assert.Equal(2, clicks);

                // With clicking disabled, a press keeps Down unchanged and the panel turns
                // ButtonFace, yet evClick still fires.
                toggle.EnableClck = false;
                Ui.Press(toggle);
                Assert.False(toggle.Down);
                Assert.Equal(SystemColors.ButtonFace, toggle.BackColor);
                Assert.Equal(3, clicks);
            }
        }

        [Fact]
        public void LampGridMarksTheLampThatIsSet()
        {
            cLampPanel grid = new cLampPanel();
            // Six rows of eight lamps.
            Assert.Equal(6, grid.Data.GetLength(0));
            Assert.Equal(8, grid.Data.GetLength(1));
            // The control index is row*9 + 1 + column; for row 1, lamp 2 the caption is GPI11.
            Assert.Equal("GPI11", ((cLabeledPanel)grid.Controls[1 * 9 + 1 + 2]).Caption);
            grid.Data[1, 2].Down = true;
            Assert.True(grid.Data[1, 2].Down);
            Assert.True(grid.Data[1, 2].Enabled);
            // Setting one lamp leaves its neighbour up.
            Assert.False(grid.Data[1, 3].Down);
        }
    }
}
