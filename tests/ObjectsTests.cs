/*
 * Tests the message, queue, framing protocols and channel classes using in-memory ports. Encode
 * builds 5566 frames for comparison, and FeedPort hands a channel its input on the first Read. The
 * channel tests show that one Tick reads and decodes input before writing a single queued message,
 * and logs each step when ToFile is set. The console test swaps the Console streams and restores
 * them afterwards.
 */
using System;
using System.Collections;
using System.IO;
using FenriLia.BrareDex.Channels;
using FenriLia.BrareDex.Objects;
using Xunit;

namespace Tests
{
    public class ObjectsTests
    {
        [Fact]
        public void MessageKeepsACopyAndQueueKeepsOrder()
        {
            byte[] body = { 1, 2, 3 };
            cMessage m = new cMessage(body);
            // Changing the source array or the returned array must not touch the message, so both
            // sides copy.
            body[0] = 9;
            m.ToByteArray()[1] = 9;
            Assert.Equal("[From:(0)Object][To:(0)Object]:{1,2,3}", m.ToString());

            cMessQeue q = new cMessQeue();
            cMessage second = new cMessage(new byte[] { 4 });
            // The queue hands messages out first in, first out, and returns null once it is empty.
            q.Put(m); q.Put(second);
            Assert.Same(m, q.Get());
            Assert.Same(second, q.Get());
            Assert.Null(q.Get());
        }

        static ArrayList List(params byte[] b) { return new ArrayList(b); }

        /// <summary>
        /// Fails the test unless encoding succeeds and leaves no bytes over.
        /// </summary>
        static byte[] Encode(params byte[] data)
        {
            ArrayList outBuf = new ArrayList(), rest;
            Assert.True(new cProtocolFund_5566().Encode(List(data), ref outBuf, out rest));
            Assert.Empty(rest);
            return (byte[])outBuf.ToArray(typeof(byte));
        }

        [Fact]
        public void Frame5566EscapesAndChecksums()
        {
            // size 2 -> 0x82,0x80; 0x05 escaped to 04,0D; sum 0x114, negated 0xFEEC
            Assert.Equal(new byte[] { 5, 5, 0x82, 0x80, 0x01, 0x04, 0x0D, 0xEC, 0xFD, 6, 6 }, Encode(1, 5));

            // A long run of 0xFF bytes must survive encoding and decoding unchanged.
            byte[] large = new byte[200];
            for (int i = 0; i < large.Length; i++) large[i] = 0xFF;
            ArrayList outBuf = new ArrayList(), rest;
            Assert.True(new cProtocolFund_5566().Decode(List(Encode(large)), ref outBuf, out rest));
            Assert.Equal(large, outBuf.ToArray(typeof(byte)));
        }

        [Fact]
        public void Decode5566FindsSplitFramesAndRefusesBadOnes()
        {
            cProtocolFund_5566 p = new cProtocolFund_5566();
            byte[] frame = Encode(0x84, 5, 0x10);
            ArrayList outBuf = new ArrayList(), rest;

            // With only the first four bytes there is no full frame yet, so Decode returns false.
            Assert.False(p.Decode(List(frame[0], frame[1], frame[2], frame[3]), ref outBuf, out rest));
            ArrayList tail = new ArrayList(frame);
            tail.RemoveRange(0, 4);
            tail.Add((byte)0x99);
            // The rest of the frame plus a stray byte completes the frame, so the decoder keeps
            // the earlier part between calls.
            Assert.True(p.Decode(tail, ref outBuf, out rest));
            Assert.Equal(new byte[] { 0x84, 5, 0x10 }, (byte[])outBuf.ToArray(typeof(byte)));

            byte[] bad = (byte[])frame.Clone();
            // Flips a check byte, four from the end, just before the closing 6,6.
            bad[bad.Length - 4] ^= 1;
            outBuf.Clear();
            Assert.False(p.Decode(List(bad), ref outBuf, out rest));
            byte[] shortFrame = (byte[])frame.Clone();
            // Sets the size byte for one more payload byte than the frame has.
            shortFrame[2] = 0x84;
            Assert.False(p.Decode(List(shortFrame), ref outBuf, out rest));
            // A single 5 does not start a frame.
            Assert.False(p.Decode(List(0, 5, 0x81, 6, 6), ref outBuf, out rest));
            // None of the failed decodes added anything to outBuf.
            Assert.Empty(outBuf);
        }

        [Fact]
        public void ChannelWritesOneMessageATickReadsFramesAndLogs()
        {
            string log = Path.GetTempFileName();
            // The port answers with one encoded frame holding 7 and 8.
            FeedPort port = new FeedPort(Encode(7, 8));
            cChannel ch = new cChannel(port, new cProtocolFund_5566());
            ch.ToFile = true;
            ch.ToFileName = log;
            ch.Put(new cMessage(new byte[] { 1 }));
            ch.Put(new cMessage(new byte[] { 2 }));
            // One Tick writes only the first queued message and decodes the fed frame.
            ch.Tick();
            Assert.Equal(Encode(1), port.Written.ToArray(typeof(byte)));
            Assert.Equal("[From:(0)Channel][To:(0)Object]:{7,8}", ch.Get().ToString());
            Assert.Null(ch.Get());
            ch.ToFile = false;
            ch.Tick();
            // The second Tick writes the second message; at 9 bytes per one-byte frame, that makes
            // 18.
            Assert.Equal(18, port.Written.Count);

            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            // Only the first Tick was logged, as four lines in order: raw bytes read, the decoded
            // message, the message taken from the queue, and the bytes coded to the port.
            Assert.Equal(4, lines.Length);
            // Raw bytes are logged in decimal, split by |. Here 7 and 8 appear escaped as 4,15 and
            // 4,16.
            Assert.EndsWith(";;|5|5|130|128|4|15|4|16|215|253|6|6;Read", lines[0]);
            Assert.EndsWith(";;[From:(0)Channel][To:(0)Object]:{7,8};decoded", lines[1]);
            Assert.EndsWith(";[From:(0)Object][To:(0)Object]:{1};;From Queue", lines[2]);
            Assert.EndsWith(";|5|5|129|128|1|254|253|6|6;;Coded to port", lines[3]);
        }

        [Fact]
        public void ConsoleChannelWritesBytesAndReadsALine()
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("Hi\n"));
                Console.SetOut(written);
                // A channel built with no arguments works on the console.
                cChannel ch = new cChannel();
                ch.Put(new cMessage(new byte[] { 79, 107 }));
                ch.Tick();
                Assert.Equal(new byte[] { 72, 105 }, ch.Get().ToByteArray());
                // Each written byte is printed as a character followed by a space, and then the
                // line ends.
                Assert.Equal("O k " + Environment.NewLine, written.ToString());
            }
            finally
            {
                // Restored in finally so that other tests and the runner get their console back.
                Console.SetIn(input);
                Console.SetOut(output);
            }
        }

        [Fact]
        public void ByteProtocolGivesOneMessagePerByte()
        {
            // Both bytes arrive in a single Read.
            cChannel ch = new cChannel(new FeedPort(0xB5, 0xC3), new cProtocolFund_Byte());
            ch.Tick();
            // The byte protocol turns each byte into its own message, in order.
            Assert.Equal(new byte[] { 0xB5 }, ch.Get().ToByteArray());
            Assert.Equal(new byte[] { 0xC3 }, ch.Get().ToByteArray());
            Assert.Null(ch.Get());
        }
    }

    /// <summary>A port that gives its bytes on the first Read.</summary>
    public class FeedPort : RecordPort
    {
        ArrayList Bytes;
        public FeedPort(params byte[] b) { Bytes = new ArrayList(b); }
        /// <summary>
        /// Hands out its bytes once and returns null after that.
        /// </summary>
        public override ArrayList Read() { ArrayList r = Bytes; Bytes = null; return r; }
    }
}
