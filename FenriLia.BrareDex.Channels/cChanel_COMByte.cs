/*
 * Uses the same COM-port channel with the byte protocol, which passes on one byte per decode call;
 * InitProtocol always succeeds.
 */
using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
    public class cChanel_COMByte : cChanel_COM
    {
        protected override void FillNameID()
        { _Name = "Channel: packet=byte via COM-port"; }
        protected override bool InitProtocol(params string[] list)
        {
            Protocol = new cProtocolFund_Byte();
            return true;
        }
    }
}
