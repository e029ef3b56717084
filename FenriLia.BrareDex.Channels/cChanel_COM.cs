/*
 * Binds a channel to an RS-232 port: InitPort creates the port object and initialises it with a
 * port name and baud rate.
 */
using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
    public class cChanel_COM : cChannel
    {
        protected override void FillNameID()
        { _Name = "Channel with COM port"; }


        public string PortName = "COM1";
        public string BaudRate = "57600";

        protected override bool InitPort(params string[] list)
        {
            Port = new cCommuPort_RS232();
            // A null argument keeps the current default, but the list must still hold at least two
            // entries.
            PortName = list[0] ?? PortName;
            BaudRate = list[1] ?? BaudRate;
            return Port.Init(PortName, BaudRate);
        }


    }
}
