/*
 * Wraps a SerialPort behind the port interface. Init builds a fresh SerialPort from a name string
 * and a baud-rate string, and Open and Close manage it. Write sends an ArrayList of bytes, and
 * Read returns only what is already buffered. A third argument "TeSt" switches on test mode: Write
 * keeps a copy of each sent list, and Read returns that copy, trimmed, whenever nothing is
 * buffered. Open() without arguments relies on an earlier Init.
 */
using System;
using System.IO.Ports;
using System.Collections;
using System.Xml;

using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
    public class cCommuPort_RS232 : cCommuPort
    {
        bool TestMode = false;//переход в режим теста через вызов OPEN("PortName","BaudRate","TeSt");

        protected override void FillNameID()
        { _Name = "COMport"; }

        ArrayList TestIN = new ArrayList();
        protected SerialPort Port = new SerialPort();

        #region новые конструкторы

        public cCommuPort_RS232() { }
        public cCommuPort_RS232(params string[] list) { Init(list); }
        public cCommuPort_RS232(bool IsToBeOpen, params string[] list)
        {
            Init(list);
            if (IsToBeOpen) Open();
        }
        ~cCommuPort_RS232()
        {
            Port.Close();
        }
        #endregion

        #region Основные методы

        public override bool Init(params string[] list)
        {
            // An open port is closed before it is replaced by a new SerialPort.
            if (Port.IsOpen) Close();
            Port = new System.IO.Ports.SerialPort();
            Port.PortName = list[0];
            // XmlConvert.ToInt32 throws on a non-numeric string, and Init does not catch it, so
            // the exception reaches the constructors.
            Port.BaudRate = XmlConvert.ToInt32(list[1]);
            if ((list.Length > 2) && (list[2] == "TeSt"))
            {
                TestMode = true;
            }
            return true;
        }

        public override bool Close()
        {
            try
            {
                Port.Close();
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
            return true;
        }
        public override bool Open()
        {
            try
            {
                if (Port.IsOpen) Close();
                Port.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }
        public override bool Open(params string[] list)
        {
            try
            {
                // Bad input makes Init throw rather than return false; the catch below turns that
                // into false.
                if (!Init(list)) return false;
                Port.Open();
                if ((list.Length > 2) && (list[2] == "TeSt"))
                {
                    TestMode = true;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override void Write(ArrayList Input)
        {
            byte[] b = (byte[])Input.ToArray(typeof(byte));
            // Every element must be a boxed byte, or the ToArray cast throws.
            Port.Write(b, 0, Input.Count);
            if (TestMode) TestIN = (ArrayList)Input.Clone();
        }//записали

        public override ArrayList Read()
        {
            try
            {

                // Reads only what is already buffered and never blocks. It returns null when
                // nothing arrives; a short read returns the bytes it got.
                int numBytesToRead = Port.BytesToRead;
                if (numBytesToRead > 0)
                {		//порт работет и есть байты
                    byte[] b = new Byte[numBytesToRead];
                    // Port.Read may return fewer bytes than requested, so the array is shrunk to
                    // the count actually read.
                    Array.Resize(ref b, Port.Read(b, 0, b.Length));
                    if (b.Length > 0)
                    {		//данные в порту прочитали
                        ArrayList a = new ArrayList();
                        a.AddRange(b);
                        return a;
                    }
                    return null;
                }
                else//нет данных - может, переключен на test порт
                {		//для теста - возвращаем записанные байты, укороченные на 1
                    if (TestMode)
                    {
                        int numTD = 1;
                        // Removes the element just before the last one: for [1,2,3,4] it returns
                        // [1,2,4]. Each call trims the same stored list again. With fewer than two
                        // items the call throws, and the catch returns null.
                        TestIN.RemoveRange(TestIN.Count - 1 - numTD, numTD);
                        return TestIN;
                    }
                    else return null;
                }
            }catch{
                return null;
            }
        }
        #endregion
    }
}
