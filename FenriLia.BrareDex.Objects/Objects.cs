/*
 * Moves byte messages between two queues and a communication port through a protocol layer. Every
 * class derives from cObject, whose constructor calls the virtual FillNameID so each subclass sets
 * its own name and ID. A caller puts cMessage objects into a cChannel and calls Tick repeatedly.
 * Each tick reads port bytes and decodes them into messages for Get, then encodes at most one
 * queued message and writes it to the port, optionally logging each step to a file. The base port
 * uses the console and the base protocol passes bytes through unchanged, and overrides of their
 * virtual methods change both.
 */
using System;
using System.Collections;
using System.IO;



namespace FenriLia.BrareDex.Objects
{
	#region Bas Classes

    /// <summary>
    /// Root of every class here; ToString gives "(ID)Name", for example "(2)Message".
    /// </summary>
    public class cObject
    {
        // ====The Object Identificator===
        protected int _ID;
        /// <summary>
        /// The setter is empty, so assigning ID or Name from outside has no effect; only FillNameID
        /// and subclass code change them.
        /// </summary>
        public int ID { get { return _ID; } set { } }

        // ====The Object Name===
        public String Name { get { return _Name; } set { } }
        /// <summary>
        /// Overrides that set only _Name leave _ID at its default 0, so such objects print as
        /// "(0)Name".
        /// </summary>
        virtual protected void FillNameID()
        { _Name = "Object"; _ID = 0; }
        /// <summary>
        /// The cObject constructor's FillNameID call replaces this value in every class shown.
        /// </summary>
        protected string _Name = "Not Defined";

        // ====The Object Constructor===
        public cObject() { FillNameID(); }

        // ====The base "live" method===
        public virtual void Tick() { }

        // ===== Convert to string ===
        public override string ToString() { return "(" + ID.ToString() + ")" + Name; }
   }

    // ====Message Exchange system Section===
    #region Messages Section

    public class cAddress : cObject
    {
        /// <summary>
        /// The endpoints are only read to build the text from ToString.
        /// </summary>
        cObject From;
        cObject To;

        protected override void FillNameID()
        { _Name = "Address"; _ID = 1; }

        /// <summary>
        /// Without endpoints both default to plain cObjects, printing as
        /// "[From:(0)Object][To:(0)Object]".
        /// </summary>
        public cAddress()
        { From = new cObject(); To = new cObject(); }
        public cAddress(cObject _From, cObject _To) { From = _From; To = _To; }

        public override string ToString()
        {
            return "[From:" + From.ToString() + "]" + "[To:" + To.ToString() + "]";
        }


    }

    public class cMessage : cObject
    {
        cAddress addr;
        protected byte[] Body;

        protected override void FillNameID()
        { _Name = "Message"; _ID = 2; }


        /// <summary>
        /// The body is copied, so later changes to the caller's array do not reach the message; a
        /// null body throws on the Length read.
        /// </summary>
        public cMessage(byte[] _Body)
        {
            addr = new cAddress();

            Body = new byte[_Body.Length];
            _Body.CopyTo(Body, 0);
        }

        public cMessage(cObject From, cObject To, byte[] _Body)
        {
            addr = new cAddress(From, To);

            Body = new byte[_Body.Length];
            _Body.CopyTo(Body, 0);
        }

        public byte[] ToByteArray()
        {
            // A copy is returned so callers cannot change the stored body.
            return (byte[])Body.Clone();
        }

        public override string ToString()
        {

            // Bytes print as comma-separated decimals, so body {65,66} ends in ":{65,66}".
            string str = "";
            for (int i = 0; i < Body.Length; i++)
            {
                if (i > 0) { str += ","; }
                str += Body[i].ToString();
            }

            return addr.ToString() + ":{" + str + "}";

        }

    }

    /// <summary>
    /// Only the name is set, so the ID stays 0.
    /// </summary>
    public class cMessQeue : cObject
    {
        protected Queue que = new Queue();

        protected override void FillNameID()
        { _Name = "Message Queue"; }

        public bool Put(cMessage mess)
        {
            que.Enqueue(mess);
            return true;
        }

        /// <summary>
        /// Dequeue throws InvalidOperationException on an empty queue; it becomes null, so callers
        /// test for null instead of counting.
        /// </summary>
        public cMessage Get()
        {
            try
            {
                return (cMessage)que.Dequeue();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

    }

    #endregion

    #region Port Layer

    public class cCommuPort : cObject
    {
        protected override void FillNameID()
        { _Name = "Communication Port"; }

        virtual public bool Init(params string[] list)
        { return true; }

        /// <summary>
        /// Every element must be a boxed byte or the unboxing cast throws; each prints as a
        /// character then a space, so bytes {72,105} print "H i " and a newline.
        /// </summary>
        virtual public void Write(ArrayList Input)
        {
            foreach (byte ch in Input)
            {
                Console.Write((char)ch);
                Console.Write(' ');
            }
            Console.WriteLine();
        }

        virtual public ArrayList Read()
        {
            ArrayList ToReturn = new ArrayList();

            // Reading blocks until a console line arrives, and each character becomes one list
            // element, a byte. At the end of the input there is no line, and null means no data.
            string str = Console.ReadLine();
            if (str == null) return null;
            foreach (char ch in str)
            {
                // The cast keeps only the low 8 bits of each char.
                ToReturn.Add((byte)ch);
            }

            return ToReturn;
        }

        virtual public bool Open(params string[] list)
        { return true; }

        virtual public bool Open()
        { return true; }

        virtual public bool Close()
        { return true; }
    }

    #endregion

    #region Protocol Layer

    public class cProtocolFund : cObject
    {
        protected override void FillNameID()
        { _Name = "Protocol"; }

        /// <summary>
        /// Decode stages take 0 to 2 and encode stages 3 to 5, so one enum covers both directions
        /// without overlapping values.
        /// </summary>
        public enum eCodeStage : int
        {
            deEmpty = 0,
            deInProcess = 1,
            deReady = 2,

            enEmpty = 3,
            enInProcess = 4,
            enReady = 5,
        }

        public enum eErrors : int
        {
            PackNotFinished = 0,
            FormatError = 1,
            CheckSumError = 2,
            None = 3
        }

        public eCodeStage enCodeStage;
        public eCodeStage deCodeStage;

        public eErrors Error = eErrors.None;

        public cProtocolFund()
        {
            enCodeStage = eCodeStage.enEmpty;
            deCodeStage = eCodeStage.deEmpty;
        }

        /// <summary>
        /// All input is appended to OUTBuffer and Remainder is empty, so [1,2] adds 1 and 2 after
        /// whatever OUTBuffer held. Any exception, such as from a null buffer, gives false and a
        /// null Remainder.
        /// </summary>
        virtual public bool Encode(ArrayList INBuffer, ref ArrayList OUTBuffer, out ArrayList Remainder)
        {
            try
            {
                OUTBuffer.AddRange(INBuffer);
                Remainder = new ArrayList();
                return true;
            }
            catch
            {
                Remainder = null;
                return false;
            }
        }

        /// <summary>
        /// Tick keeps calling Decode while the remainder holds bytes, so an override must bring the
        /// remainder to empty for that loop to end; this one does it in a single call.
        /// </summary>
        virtual public bool Decode(ArrayList INBuffer, ref ArrayList OUTBuffer, out ArrayList Remainder)
        {
            try
            {
                OUTBuffer.AddRange(INBuffer);
                Remainder = new ArrayList();
                return true;
            }
            catch
            {
                Remainder = null;
                return false;
            }
        }
    }

    #endregion

    #region Channel class

    /// <summary>
    /// queIn holds messages waiting to go to the port, and queOut holds messages decoded from it;
    /// the four ArrayLists carry bytes between these queues and the protocol.
    /// </summary>
    public class cChannel : cObject
    {
        public enum InitErrors : int
        {
            None = 0,
            PortInit = 1,
            Other = 2
        }

        protected DateTime dtBirthDateTime;

        protected bool _ToFile;
        public bool ToFile { get { return _ToFile; } set { _ToFile = value; } }
        public string ToFileName;
        protected StreamWriter sw;

        protected InitErrors ErrorCode;

        protected cMessQeue queIn;
        protected cMessQeue queOut;

        protected cCommuPort Port;
        protected cProtocolFund Protocol;

        protected ArrayList alInNotCoded;
        protected ArrayList alInCoded;

        protected ArrayList alOutNotCoded;
        protected ArrayList alOutCoded;

        protected override void FillNameID()
        { _Name = "Channel"; }

        public InitErrors Error { get { return ErrorCode; } }

        /// <summary>
        /// Sets up buffers, queues, logging defaults and the start time that log lines measure
        /// from; both constructors call it after choosing the port and protocol.
        /// </summary>
        protected void DefMaens()
        {
            alInNotCoded = new ArrayList();
            alInCoded = new ArrayList();
            alOutNotCoded = new ArrayList();
            alOutCoded = new ArrayList();

            queIn = new cMessQeue();
            queOut = new cMessQeue();

            _ToFile = false;
            ToFileName = "Channel.log";
            dtBirthDateTime = DateTime.Now;
        }

        /// <summary>
        /// Closes a writer still open when the channel is collected.
        /// </summary>
        ~cChannel()
        {
            if (sw != null) { sw.Close(); }
        }

        public cChannel()
        {
            Port = new cCommuPort();
            Protocol = new cProtocolFund();
            ErrorCode = InitErrors.None;

            DefMaens();
        }

        /// <summary>
        /// If either argument is null, Init leaves Port and Protocol unset and Error reports
        /// PortInit.
        /// </summary>
        public cChannel(cCommuPort _Port, cProtocolFund _Protocol)
        {
            if (Init(_Port, _Protocol))
            {
                ErrorCode = InitErrors.None;
            }
            else
            {
                ErrorCode = InitErrors.PortInit;
            }

            DefMaens();
        }

        virtual public bool Init(cCommuPort _Port, cProtocolFund _Protocol)
        {
            if (_Port != null && _Protocol != null)
            {
                Port = _Port;
                Protocol = _Protocol;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both steps ignore list and install the base console port and pass-through protocol;
        /// &amp;&amp; skips InitProtocol if InitPort returns false.
        /// </summary>
        virtual public bool Init(params string[] list)
        {
            return (InitPort(list) && InitProtocol(list));
        }
        virtual protected bool InitPort(params string[] list)
        {
            Port = new cCommuPort();
            return true;
        }
        virtual protected bool InitProtocol(params string[] list)
        {
            Protocol = new cProtocolFund();
            return true;
        }

        public bool OpenPort(params string[] list)
        {
            return Port.Open(list);
        }

        public bool OpenPort()
        {
            return Port.Open();
        }

        public bool ClosePort()
        {
            return Port.Close();
        }

        /// <summary>
        /// Messages put here are sent to the port by later ticks, one per tick.
        /// </summary>
        public void Put(cMessage oElement)
        {
            queIn.Put(oElement);
        }

        /// <summary>
        /// Returns a message decoded from the port, or null when none is waiting.
        /// </summary>
        public cMessage Get()
        {
            return queOut.Get();
        }

        public override void Tick()
        {
            // A writer left open by a tick that ended early is closed first.
            if (sw != null) { sw.Close(); sw = null; }
            if (_ToFile)
            {
                // Opened in append mode under the current directory, so every tick adds to the
                // same log.
                sw = new StreamWriter(System.IO.Path.Combine(System.IO.Path.GetFullPath("."), ToFileName), true);
            }

            // ===== Stage I  From Port to Queue  ======================
            string buf;
            ArrayList INPortBuffer = Port.Read();
            buf = "";
            if (INPortBuffer != null)
                for (int i = 0; i < INPortBuffer.Count; i++)
                { buf = buf + '|' + ((Byte)INPortBuffer[i]).ToString(); }
            else
                buf = "Empty";

            // Log lines begin with the time elapsed since construction, followed by semicolon
            // fields; reading "AB" logs a line ending ";;|65|66;Read".
            if (sw != null) sw.WriteLine((DateTime.Now - dtBirthDateTime).ToString() + ";;" + buf + ";Read");

            if (INPortBuffer != null)
            {
                // Decode replaces alInCoded with its remainder on each pass, and the loop below
                // ends only once that remainder is empty.
                alInCoded.AddRange(INPortBuffer);

                // --- decode until any bytes in port not ready 
                while (alInCoded.Count > 0)
                {
                    //---- Decoding ...
                    if (Protocol.Decode(alInCoded, ref alInNotCoded, out alInCoded))
                    {
                        Byte[] block = (Byte[])alInNotCoded.ToArray(typeof(Byte));
                        // Each decoded block becomes a message from this channel to a fresh
                        // cObject, printing as "[From:(0)Channel][To:(0)Object]:{65,66}".
                        cMessage mess = new cMessage(this, new cObject(), block);

                        queOut.Put(mess);
                        if (sw != null) sw.WriteLine((DateTime.Now - dtBirthDateTime).ToString() + ";;" + mess.ToString() + ";decoded");

                        // Cleared so the next decoded block does not carry this block's bytes.
                        alInNotCoded.Clear();
                    }
                }
            }

            // ===== Stage II From Queue to Port ==============================
            // Only one queued message is sent per Tick, so N messages take N ticks.
            cMessage FromQue = queIn.Get();

            if (sw != null) sw.WriteLine((DateTime.Now - dtBirthDateTime).ToString() + ";" + ((FromQue != null) ? FromQue.ToString() : "Empty") + ";;From Queue");


            // The message bytes join any leftover unencoded bytes, and Encode then replaces
            // alOutNotCoded with whatever it did not consume.
            if (FromQue != null)
            {
                // --- push it in not coded envelop and encode ---
                alOutNotCoded.AddRange(FromQue.ToByteArray());

                // ---- Coding ...
                if (Protocol.Encode(alOutNotCoded, ref alOutCoded, out alOutNotCoded))
                {
                    //---- write in port already Coded
                    Port.Write(alOutCoded);
                    buf = "";
                    for (int i = 0; i < alOutCoded.Count; i++)
                    { buf = buf + '|' + ((Byte)alOutCoded[i]).ToString(); }
                    if (sw != null) sw.WriteLine((DateTime.Now - dtBirthDateTime).ToString() + ";" + buf + ";;Coded to port");

                    // Cleared after writing so the same bytes are not sent again on the next tick.
                    alOutCoded.Clear();
                }
            }
            // Closing at the end of each tick flushes the log, so entries reach the file even if
            // no later tick runs.
            if (sw != null) { sw.Close(); sw = null; }
        }
    }

    #endregion

	#endregion

}
