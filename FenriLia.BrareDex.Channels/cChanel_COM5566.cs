/*
 * Reuses the COM-port channel's port setup and pairs it with the 5566 packet protocol;
 * InitProtocol ignores its arguments and always succeeds.
 */
using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
    public class cChanel_COM5566 : cChanel_COM
    {
        protected override void FillNameID()
        { _Name = "Channel: packet = [05,05,L1,L2,...ESC...,CHS1,CHS2,06,06] via COM-port"; }

        protected override bool InitProtocol(params string[] list)
        {
            Protocol = new cProtocolFund_5566();
            return true;
        }

    }
}
