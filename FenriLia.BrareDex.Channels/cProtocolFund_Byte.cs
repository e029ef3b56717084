/*
 * Decodes with no framing: each call moves only the first input byte to the output, returns the
 * rest as the remainder and reports success.
 */
using System.Collections;

using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
	public class cProtocolFund_Byte: cProtocolFund
	{
		#region протокол: ни заголовка, ни конца; буфер =  массив байт

		public override bool Decode(ArrayList INBuffer, ref ArrayList OUTBuffer, out ArrayList Remainder)
		{
			Remainder = new ArrayList();
			Remainder.AddRange(INBuffer);
			// An empty input list throws here.
			byte bt = (byte)INBuffer[0];
			OUTBuffer.Add(bt);	//добавим в выходной буфер первый байт из входного
			Remainder.Remove(bt);	//Remainder = -Decoded
			return true;
		}

		#endregion
	}
}
