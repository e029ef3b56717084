using System;
using System.Collections;

using FenriLia.BrareDex.Objects;

namespace FenriLia.BrareDex.Channels
{
    public class cProtocolFund_5566 : cProtocolFund
    {
        #region Константы:токены протокола

        /// <summary>
        /// ESC_SHIFT shares the value of XOFF. Bytes from ESC through MAXSRV are sent escaped, so
        /// raw control bytes never occur inside a frame's data.
        /// </summary>
        public enum eConstants : byte
        {
            ESC = 0x04,
            SOB = 0x05,
            EOB = 0x06,
            XON = 0x07,
            XOFF = 0x08,
            ESC_SHIFT = 0x08,
            MAXSRV = 0x0B,
        }

        #endregion
        #region Контрольная сумма - статистика по данным кодера

        /// <summary>
        /// Running 16-bit sum of every byte written after the two SOB marks. It wraps silently on
        /// overflow.
        /// </summary>
        protected UInt16 CheckSum_Encode;		//контрольная сумма s + size

        #endregion
        #region переменные и свойства для Декодера

        protected enum edeStages
        {
            Mark = 0,		//ожидание SOB
            Translate = 1,	//раскодировка и EOB
        }
        protected enum edeExpects
        {
            None = 0,	//ничего не ждем, только SOB
            Start = 1,	//первый SOB, второй - в потоке
            DataByte = 2,//данные в буфере
            End = 3,	//первый EOB, второй - в потоке
        }

        public enum eMarkErrors
        {
            None = 0,
            //первый символ не прочитан в последовательности
            Start_Instead_End = 0x01,//вместо первой метки SOB прочитан EOB(недосланы данные)
            Start_Inside_Pack = 0x02, //вместо первой метки SOB прочитан снова SOB 
            //второй символ не прочитан в последовательности
            End_Instead_Start = 0x03, //вместо первой метки EOB прочитан SOB(ошибка?протокола)
            NoSecondStart = 0x04, //вместо второй метки SOB получены другие данные
            NoSecondEnd = 0x05, //вместо второй метки EOB получены другие данные
        }

        public enum eTransErrors
        {
            None = 0,
            LengthReal_Greater = 0x01,//реальная длина пакета больше присланного SIZE
            LengthReal_Smaller = 0x02,//реальная длина пакета меньше чем заявлено в SIZE
            CheckSum_Incorrect = 0x03,//контрольная сумма не сошлась => искажены данные
            Format_Error = 0x04,	//ошибка в формате - не символ 0x05
        }

        private edeStages deStage;
        private edeExpects deExpect;
        private eMarkErrors MarkError;
        private eTransErrors TransError;
        protected ArrayList deCoded = new ArrayList();		//буфер для декодера
        #endregion

        #region перегрузка конструкторов
        public cProtocolFund_5566()
        {
            ResetReader();
        }
        #endregion

        #region пакетирование - iRecorder

        /// <summary>
        /// Writes SOB,SOB and the length split into two 7-bit groups, each with bit 7 set. For 200
        /// data bytes that gives s1=0xC8 and s2=0x81. Lengths above 16383 lose their high bits.
        /// </summary>
        protected virtual void FormHeader(ArrayList INBuffer, out ArrayList Header)
        {
            try
            {
                byte bt = 0;
                Header = new ArrayList();

                // The checksum restarts here, so FormHeader must run before EncodeByte and
                // FormEnding for each packet.
                CheckSum_Encode = 0;
                Header.Add((byte)eConstants.SOB);		//метка 1 должна быть
                Header.Add((byte)eConstants.SOB);		//метка 2 должна быть
                //формирование и добавление SIZE1,2 : SIZE=длина данных + CHS=сумме кодированных байтов
                bt = (byte)(INBuffer.Count | 0x80);						//size.s1
                Header.Add(bt);
                CheckSum_Encode += bt;
                bt = (byte)(INBuffer.Count >> 7 | 0x80);				//size.s2
                Header.Add(bt);
                CheckSum_Encode += bt;
            }
            catch
            {
                Header = null;
            }
        }

        /// <summary>
        /// Sends the two's-complement of the running sum as two bytes, then EOB,EOB. For a sum of
        /// 0x0150 the value is 0xFEB0, giving s1=0xB0 and s2=0xFD. Both have bit 7 set, like the
        /// size bytes.
        /// </summary>
        protected virtual bool FormEnding(ArrayList DONEBuffer, out ArrayList Ending)
        {
            try
            {
                byte bt = 0;
                Ending = new ArrayList();

                // Must run after every data byte has been added to CheckSum_Encode.
                CheckSum_Encode = (UInt16)(0 - CheckSum_Encode);				//отрицательная от суммы (старшие 1)
                bt = (byte)(CheckSum_Encode | 0x80);					//chs.s1
                Ending.Add(bt);
                bt = (byte)(CheckSum_Encode >> 7 | 0x80);					//chs.s2
                Ending.Add(bt);
                Ending.Add((byte)eConstants.EOB); //метка 1 должна быть
                Ending.Add((byte)eConstants.EOB); //метка 2 должна быть
                return true;
            }
            catch//oops
            {
                Ending = null;
                return false;
            }
        }

        /// <summary>
        /// A byte in the ESC..MAXSRV range becomes ESC followed by the byte plus ESC_SHIFT. For
        /// example 0x05 becomes 04,0D. Both bytes count toward the checksum.
        /// </summary>
        protected virtual void EncodeByte(byte InByte, out ArrayList OutByte)
        {
            OutByte = new ArrayList();

            byte bt = 0;
            if ((byte)eConstants.ESC <= InByte && InByte <= (byte)eConstants.MAXSRV)
            {
                OutByte.Add((byte)eConstants.ESC);		//1-ый симв. SC
                CheckSum_Encode += (byte)eConstants.ESC;
                bt = (byte)(InByte + (byte)eConstants.ESC_SHIFT); //2-ой c посылаемым байтом смещенным 
            }
            else
            {
                bt = InByte;
            }
            OutByte.Add(bt);
            CheckSum_Encode += bt;
        }

        /// <summary>
        /// Builds one complete frame from all of INBuffer and appends it to OUTBuffer only at the
        /// end. On an exception OUTBuffer is left untouched and Remainder is null.
        /// </summary>
        public override bool Encode(ArrayList INBuffer, ref ArrayList OUTBuffer, out ArrayList Remainder)
        {
            try
            {
                ArrayList tempBuf = new ArrayList();
                ArrayList tempOut = new ArrayList();
                Remainder = new ArrayList();
                Remainder.AddRange(INBuffer);
                bool b;
                FormHeader(INBuffer, out tempOut);
                tempBuf.AddRange(tempOut);
                foreach (byte by in INBuffer)
                {
                    EncodeByte(by, out tempOut);
                    tempBuf.AddRange(tempOut);
                    // Remainder shrinks one matching value per byte, so it is empty after a full
                    // encode.
                    Remainder.Remove(by);
                }
                b = FormEnding(tempBuf, out tempOut);
                tempBuf.AddRange(tempOut);
                OUTBuffer.AddRange(tempBuf);
                return b;
            }
            catch
            {
                Remainder = null;
                return false;
            }
        }
        #endregion

        #region рассыпаем iPartition

        private void ClearReader()
        {
            deCoded.Clear();
        }

        private void ResetReader()
        {
            ClearReader();
            deStage = edeStages.Mark;
            deExpect = edeExpects.None;
            MarkError = eMarkErrors.None;
            TransError = eTransErrors.None;
        }

        /// <summary>
        /// Validates and unescapes the frame collected in deCoded. On any failure it sets
        /// TransError and returns whatever data was decoded so far. It assumes deCoded holds at
        /// least the two marks and the two size bytes.
        /// </summary>
        protected virtual ArrayList TranslateCoded()
        {
            UInt16 CheckSum_Decode = 0;		//контрольная сумма личная s2 + s1 + size
            byte[] TempBuffer = (byte[])deCoded.ToArray(typeof(byte));
            ArrayList outBuf = new ArrayList();

            TransError = eTransErrors.None;
            #region окончательное декодирование, проверка контрольной суммы

            //контроль первых 2 символов = метки = SOB
            int i = 0, j;
            for (j = 0; j < 2; j++)
                if (TempBuffer[i++] != (byte)eConstants.SOB)
                {
                    TransError = eTransErrors.Format_Error;
                    return outBuf;
                }
            //после 2 меток (SOB) начала пакета - SIZE в 2 байтах по 7 бит
            UInt16 size = (byte)(TempBuffer[i] & 0x7F); CheckSum_Decode += TempBuffer[i++];
            // The size is rebuilt from the two 7-bit groups, the inverse of FormHeader.
            size += (UInt16)((TempBuffer[i] & 0x7F) << 7); CheckSum_Decode += TempBuffer[i++];
            //цилк по декодированию пакета
            for (; outBuf.Count < size && i < TempBuffer.Length; i++)
            {
                // A bare EOB before size bytes have been decoded means the frame carries less data
                // than its header declares.
                if (TempBuffer[i] == (byte)(eConstants.EOB))
                {
                    TransError = eTransErrors.LengthReal_Smaller;
                    return outBuf;
                }
                if (TempBuffer[i] == (byte)(eConstants.ESC) && TempBuffer.Length > i)
                {
                    CheckSum_Decode += TempBuffer[i++];
                    // Reverses EncodeByte: the escaped byte minus ESC_SHIFT gives back the
                    // original value.
                    outBuf.Add((byte)(TempBuffer[i] - (byte)eConstants.ESC_SHIFT));
                }
                else if (TempBuffer.Length > i)
                {
                    outBuf.Add(TempBuffer[i]);
                }
                else
                {
                    TransError = eTransErrors.LengthReal_Greater;
                    return outBuf;
                }
                // The checksum covers the raw frame bytes, both ESC and the shifted byte,
                // mirroring the encoder.
                CheckSum_Decode += TempBuffer[i];
            }
            // цикл закончен. Условие продолжения цикла = i < TempBuffer.Length . Т.е цикл прошел без проверки на value == SOB
            // 1ый индикатор - длина пакета больше длины кодированных данных
            // 2ой - длина пакета верна. Контроль длин пакетов произведен по:size(decoded) == outBuf(decoded)

            // декодирование произведено. Все данные и длина проверены
            //проверка контрольной суммы

            CheckSum_Decode = (UInt16)(0 - CheckSum_Decode);	//отриц. - 2 байта - (от -32768 до 32 767); без знака - 0-65 535
            // Recomputed the same way as FormEnding.
            byte s1 = (byte)(CheckSum_Decode | 0x80);
            byte s2 = (byte)(CheckSum_Decode >> 7 | 0x80);
            // The checksum is always read from the four bytes that come before the trailing
            // EOB,EOB.
            if (s1 != TempBuffer[TempBuffer.Length - 4] || s2 != TempBuffer[TempBuffer.Length - 3])
            {
                TransError = eTransErrors.CheckSum_Incorrect;
                return outBuf;
            }
            //Формат и длина - верны, контрольная сумма - верна
            //TempBuffer = 05.05.(size1.size2).DATA.(s1.s2).06.06
            TransError = eTransErrors.None;
            return outBuf;
            #endregion
        }

        /// <summary>
        /// Decodes the finished frame and resets collection so the next SOB starts a new packet.
        /// Data reaches OUTBuffer only when the frame passed every check.
        /// </summary>
        protected virtual bool FinalizeDecode(ref ArrayList OUTBuffer)
        {
            #region по окончании сбора пакетов - с раскодировкой

            ArrayList Tail = TranslateCoded();
            deStage = edeStages.Mark;		//перезапуск поиска пакета
            deCoded.Clear();				//очистили сборник
            //2) формируем вывод
            if (TransError == eTransErrors.None)
            {
                OUTBuffer.AddRange(Tail);
                return true;
            }
            return false;
            #endregion
        }
        /// <summary>
        /// State machine that scans for SOB,SOB … EOB,EOB across calls, keeping partial frames in
        /// deCoded between calls. It returns true after the first good frame. Bytes not yet
        /// consumed are left in Remainder for the next call.
        /// </summary>
        public override bool Decode(ArrayList INBuffer, ref ArrayList OUTBuffer, out ArrayList Remainder)
        {
            Remainder = new ArrayList();
            Remainder.AddRange(INBuffer);

            foreach (byte by in INBuffer)
            {
                // A frame completed in an earlier iteration is decoded before the current byte is
                // consumed. That way a successful return leaves this byte in Remainder.
                if (deStage == edeStages.Translate)
                {
                    if (FinalizeDecode(ref OUTBuffer))
                        return true;
                }
                Remainder.Remove(by);
                //получаем настоящий буфер для раскодирования
                //1) части пакетов - выделяем
                if (deStage == edeStages.Mark)		//ищем на корректность пакеты
                {
                    //готовим буфер для кодирования
                    //если не выделяется как пакет с данными
                    switch (by)
                    {
                        case (byte)eConstants.SOB:
                            switch (deExpect)
                            {
                                case edeExpects.None: //ничего не было
                                    deExpect = edeExpects.Start;
                                    deCoded.Add(by);
                                    break;
                                case edeExpects.Start://и снова метка - Пропустили новые данные
                                    deExpect = edeExpects.DataByte;
                                    deCoded.Add(by);
                                    break;
                                // A SOB in the middle of data drops the partial frame and treats
                                // this SOB as the first mark of a new one.
                                case edeExpects.DataByte: //метка посреди данных
                                    deExpect = edeExpects.Start;
                                    MarkError = eMarkErrors.Start_Inside_Pack;
                                    deCoded.Clear();
                                    deCoded.Add(by);
                                    break;
                                case edeExpects.End: //метка какая-то ложная
                                    deExpect = edeExpects.Start;
                                    MarkError = eMarkErrors.Start_Instead_End;
                                    deCoded.Clear();
                                    deCoded.Add(by);
                                    break;
                            }
                            break;
                        case (byte)eConstants.EOB:
                            switch (deExpect)
                            {
                                case edeExpects.None:
                                    { deExpect = edeExpects.None; break; }
                                case edeExpects.Start:
                                    deExpect = edeExpects.None; MarkError = eMarkErrors.End_Instead_Start;
                                    deCoded.Clear(); break;
                                // The first EOB is stored but does not end the frame. Only a
                                // second consecutive EOB switches to Translate.
                                case edeExpects.DataByte:
                                    deExpect = edeExpects.End; deCoded.Add(by); break;
                                case edeExpects.End://по-правильному пакету
                                    deStage = edeStages.Translate; deExpect = edeExpects.None;
                                    deCoded.Add(by); break;
                            }
                            break;
                        default:
                            switch (deExpect)
                            {
                                case edeExpects.DataByte: //все верно - есть данные в потоке
                                    deCoded.Add(by); break;
                                case edeExpects.Start: //это был пакет - и нет метки
                                    MarkError = eMarkErrors.NoSecondStart;
                                    deStage = edeStages.Mark; deExpect = edeExpects.None;
                                    deCoded.Clear();
                                    break;
                                case edeExpects.End: //это был пакет - и нет метки
                                    deStage = edeStages.Mark;
                                    MarkError = eMarkErrors.NoSecondEnd;
                                    deExpect = edeExpects.None;
                                    deCoded.Clear();
                                    break;
                            }
                            break;
                    }
                }
            }

            // Handles a frame whose last EOB was the final byte of this chunk.
            if (deStage == edeStages.Translate)
            {
                return FinalizeDecode(ref OUTBuffer);
            }
            return false;
        }
        #endregion
    }
}
