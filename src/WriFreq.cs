/*
 * Drives a serial exchange with a device: a four-step handshake, then either reading one 64-byte
 * block and taking two 7-character text lines from it into ApplicationData, or reading that block
 * and writing the lines back centred. DoIt runs the handshake and then ReadCHData or WriteCHData,
 * chosen by the operation given at construction, and closes the port once they finish. Each phase
 * is a busy-polling loop over the shared state field, which moves forward only when enough bytes
 * have arrived. A one-second timer sets flagRetry from another thread, and the running loop then
 * resends its pending request, up to five times per step, before returning false.
 */
using System;
using System.Text;
using System.Timers;

namespace DOTLCD_DEBUG
{
    class WriFreq
    {


        /// <summary>
        /// Sent to open the handshake, and sent again on each retry while waiting in
        /// HandShakeStep2.
        /// </summary>
        private byte[] hSTable1 = new byte[7] { 0x50, 0xBB, 0xFF, 0x20, 0x14, 0x04, 0x25 };
        /// <summary>
        /// The exact eight bytes the device must return in HandShakeStep3; any mismatch ends the
        /// handshake with false, with no retry.
        /// </summary>
        private byte[] hSTable2 = new byte[8] { 0xAA, 0x30, 0x79, 0x04, 0x00, 0x05, 0x20, 0xDD };
        /// <summary>
        /// Keeps every polling loop running; DoIt sets it at the start of a run, and each exit path
        /// inside the loops clears it.
        /// </summary>
        public bool flagTransmitting = false;
        /// <summary>
        /// Set only by the timer tick; while it is true, the loops skip the state switch and take
        /// the retry branch instead.
        /// </summary>
        private bool flagRetry = false;
        /// <summary>
        /// Retries left for the current step; each accepted reply restores it to five, so the limit
        /// applies per step, not per run.
        /// </summary>
        private byte timesOfRetry = 5;
        /// <summary>
        /// Receive buffer; 128 bytes holds the largest reply read here, a 4-byte header plus 64
        /// data bytes.
        /// </summary>
        private byte[] bufForData = new byte[128];
        public STATE state = STATE.HandShakeStep1;
        /// <summary>
        /// Start address of the block being transferred; both transfer methods set it before use,
        /// and in WriteCHData its value decides whether WriteStep1 sends the read request or the
        /// write.
        /// </summary>
        public UInt16 eepAddr = 0x1E20;
        private OPERATION_TYPE op;
        private MySerialPort sP;
        private System.Timers.Timer timer;
        private ApplicationData theRadioData;


        /// <summary>
        /// Only stores its arguments and starts the timer; no bytes are exchanged until DoIt is
        /// called.
        /// </summary>
        public WriFreq(MySerialPort sP, ApplicationData theRadioData, OPERATION_TYPE op)
        {
            this.op = op;
            this.sP = sP;
            this.theRadioData = theRadioData;
            TimerInit();
        }

        /// <summary>
        /// The timer is enabled here, so it already ticks before DoIt; an early tick only spends a
        /// retry with nothing resent, because the retry branch has no action for HandShakeStep1,
        /// and step one then restores the count.
        /// </summary>
        private void TimerInit()
        {
            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
            // With AutoReset on, a stalled step gets a tick every second, so each further second
            // without progress spends one more retry.
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        /// <summary>
        /// Called after every accepted reply, so the next step starts with five fresh retries and
        /// no pending tick.
        /// </summary>
        private void resetRetryCount()
        {
            timesOfRetry = 5;
            flagRetry = false;
        }

        /// <summary>
        /// Returns true only when the handshake and the chosen transfer both succeed. Every normal
        /// path closes the port before returning; an exception thrown anywhere inside instead stops
        /// the timer and returns false.
        /// </summary>
        public bool DoIt()
        {
            flagTransmitting = true;
            // Resetting the state here makes a second call start again from the first handshake
            // step.
            state = STATE.HandShakeStep1;

            try
            {


                if (HandShake() == true)
                {
                    if (op == OPERATION_TYPE.READ)
                    {
                        if (ReadCHData() == true)
                        {
                            sP.Close();
                            return true;
                        }
                        else
                        {
                            sP.Close();
                            return false;
                        }

                    }
                    else if (OPERATION_TYPE.WRITE == op)
                    {
                        if (WriteCHData() == true)
                        {
                            sP.Close();
                            return true;
                        }
                        else
                        {
                            sP.Close();
                            return false;
                        }

                    }
                    else
                    {
                        sP.Close();
                        return false;
                    }

                }
                else
                {
                    sP.Close();
                    return false;
                }
            }
            catch
            {
                timer.Stop();
                return false;
            }
        }

        /// <summary>
        /// Polls rather than blocks: each pass handles at most one step and moves on only once
        /// enough bytes are waiting, so the loop spins until a reply, a mismatch or exhausted
        /// retries ends it.
        /// </summary>
        private bool HandShake()
        {
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.HandShakeStep1:
                            // The state advances before the write so that a tick during the wait
                            // resends this table.
                            state = STATE.HandShakeStep2;
                            sP.Write(hSTable1, 0, hSTable1.Length);
                            resetRetryCount();
                            timer.Start();
                            break;

                        case STATE.HandShakeStep2:
                            if (sP.BytesToRead >= 1)
                            {
                                // A byte other than 0x06 is consumed and ignored; the step keeps
                                // waiting, and the next tick resends the table.
                                sP.Read(bufForData, 0, 1);
                                if (bufForData[0] == 0x06)
                                {
                                    resetRetryCount();
                                    sP.WriteByte(0x02);
                                    state = STATE.HandShakeStep3;
                                }
                            }
                            break;

                        case STATE.HandShakeStep3:
                            if (sP.BytesToRead >= 8)
                            {
                                // The reply is compared only after all eight bytes have arrived; a
                                // partial reply just waits.
                                sP.Read(bufForData, 0, 8);
                                resetRetryCount();
                                for (int i = 0; i < 8; i++)
                                {
                                    // A wrong reply is final: it returns false at once instead of
                                    // spending retries.
                                    if (bufForData[i] != hSTable2[i])
                                    {
                                        timer.Stop();
                                        flagTransmitting = false;
                                        return false;
                                    }
                                }
                                // HandShakeStep4 has no retry action, so if no 0x06 arrives, the
                                // ticks only count down the retries until the handshake fails.
                                sP.WriteByte(0x06);
                                state = STATE.HandShakeStep4;
                            }
                            break;

                        case STATE.HandShakeStep4:
                            if (sP.BytesToRead >= 1)
                            {
                                sP.Read(bufForData, 0, 1);
                                if (bufForData[0] == 0x06)
                                {
                                    resetRetryCount();
                                    // Stopping the timer right after clearing flagRetry means the
                                    // transfer loop starts with no pending retry.
                                    timer.Stop();
                                    if (op == OPERATION_TYPE.READ)
                                    {
                                        state = STATE.ReadStep1;
                                        return true;
                                    }
                                    else if (OPERATION_TYPE.WRITE == op)
                                    {
                                        state = STATE.WriteStep1;
                                        return true;
                                    }
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // Example: with no progress, ticks take the count from 5 down to 0, with one
                    // resend each in steps 2 and 3, and the sixth tick ends the handshake with
                    // false.
                    if (timesOfRetry > 0)
                    {
                        timesOfRetry--;
                        flagRetry = false;
                        switch (state)
                        {
                            case STATE.HandShakeStep2:
                                sP.Write(hSTable1, 0, hSTable1.Length);
                                break;

                            case STATE.HandShakeStep3:
                                sP.WriteByte(0x02);
                                break;
                        }
                    }
                    else
                    {
                        timer.Stop();
                        flagTransmitting = false;
                        return false;
                    }
                }

            }
            // Reached only if flagTransmitting is false on entry or is cleared outside this loop,
            // since every exit inside the loop returns directly.
            return false;
        }

        /// <summary>
        /// Reads one 64-byte block starting at 0x1EC0 and takes the two 7-byte text lines from its
        /// third 16-byte row.
        /// </summary>
        private bool ReadCHData()
        {
            // address // H //L //lenth
            byte[] reads = new byte[4] { (byte)'S', 0x1E, 0xC0, 0x40 };
            // The request is 'S', the address high and low bytes, and a length of 0x40 (64); the
            // reply is that length plus a 4-byte header, 68 bytes in all.
            eepAddr = 0x1EC0;
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.ReadStep1:
                            sP.Write(reads, 0, 4);
                            flagRetry = false;
                            timer.Start();
                            state = STATE.ReadStep2;
                            break;

                        case STATE.ReadStep2:
                            if (sP.BytesToRead >= (reads[3] + 4))
                            {
                                sP.Read(bufForData, 0, reads[3] + 4);
                                // Bytes 1 and 2 must echo the requested address, otherwise the
                                // reply is dropped and the timer, still running, brings the retry.
                                if ((bufForData[1] == reads[1]) && (bufForData[2] == reads[2]))
                                {
                                    timer.Stop();
                                    resetRetryCount();
                                    // Splits the 64 data bytes after the header into four 16-byte
                                    // rows; row 2 covers addresses 0x1EE0 to 0x1EEF.
                                    byte[][] dataTemp = new byte[4][]{ new byte[16],
                                                                       new byte[16],
                                                                       new byte[16],
                                    new byte[16] };

                                    for (int i = 0; i < 16; i++)
                                    {
                                        dataTemp[0][i] = bufForData[i + 4];
                                        dataTemp[1][i] = bufForData[i + 4 + 16];
                                        dataTemp[2][i] = bufForData[i + 4 + 32];
                                        dataTemp[3][i] = bufForData[i + 4 + 48];
                                    }

                                    if (eepAddr == 0x1EC0)
                                    {
                                        int lenLine1 = 0;
                                        int lenLine2 = 0;
                                        for (int i = 0; i < 7; i++)
                                        {
                                            if (dataTemp[2][i] != 0xFF)
                                            {
                                                lenLine1++;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }

                                        for (int i = 0 + 7; i < 7 + 7; i++)
                                        {
                                            if (dataTemp[2][i] != 0xFF)
                                            {
                                                lenLine2++;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }

                                        // A line whose first byte is 0xFF becomes seven spaces,
                                        // not an empty string.
                                        if (lenLine1 > 0)
                                        {
                                            theRadioData.pwrOnMsgLine1 = ASCIIEncoding.GetEncoding("ASCII").GetString(dataTemp[2], 0, lenLine1);
                                        }
                                        else
                                        {
                                            theRadioData.pwrOnMsgLine1 = "       ";
                                        }

                                        if (lenLine2 > 0)
                                        {
                                            theRadioData.pwrOnMsgLine2 = ASCIIEncoding.GetEncoding("ASCII").GetString(dataTemp[2], 0 + 7, lenLine2);
                                        }
                                        else
                                        {
                                            theRadioData.pwrOnMsgLine2 = "       ";
                                        }

                                    }

                                    // eepAddr was set to 0x1EC0 and is not changed before this
                                    // test, so the else branch runs: one block is read and the
                                    // session ends with 'E'. The other branch would add the
                                    // 64-byte length to the address, rewrite bytes 1 and 2 and
                                    // request the next block.
                                    if (eepAddr < 0x1EC0)
                                    {
                                        eepAddr += reads[3];
                                        reads[1] = (byte)(eepAddr >> 8);
                                        reads[2] = (byte)(eepAddr);
                                        sP.Write(reads, 0, 4);
                                        timer.Start();
                                        state = STATE.ReadStep2;
                                    }
                                    else
                                    {
                                        sP.WriteByte((byte)'E');
                                        flagTransmitting = false;
                                        return true;
                                    }
                                }
                            }
                            break;

                        case STATE.ReadStep3:
                            break;
                    }

                }
                else
                {
                    // A tick resends the whole request from ReadStep1; the timer keeps running, so
                    // after five unanswered resends the next tick returns false.
                    if (timesOfRetry > 0)
                    {
                        timesOfRetry--;
                        flagRetry = false;
                        state = STATE.ReadStep1;
                    }
                    else
                    {
                        timer.Stop();
                        flagTransmitting = false;
                        return false;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Reads the block at 0x1EC0, copies its row at 0x1EE0 into the write frame, puts the
        /// centred lines in the first 14 bytes, and writes 32 bytes back at 0x1EE0.
        /// </summary>
        private bool WriteCHData()
        {
            // address // H //L //lenth
            byte[] writes = new byte[4 + 16 * 2] {  (byte)'X', 0x1E, 0xE0, (byte)(16 * 2),
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
            // An unchanged copy of the write frame, used to restore writes before another block
            // would be sent.
            byte[] writed = new byte[4 + 16 * 2] {  (byte)'X', 0x1E, 0xE0, (byte)(16 * 2),
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF,
                0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF};
            // The same 64-byte read request as in ReadCHData; its reply is handled by this
            // method's own ReadStep2 case.
            byte[] reads = new byte[4] { (byte)'S', 0x1E, 0xC0, 0x40 };
            // Starting at 0x1EC0 makes the first WriteStep1 send the read request; ReadStep2 then
            // sets 0x1EE0, so the next WriteStep1 sends the write.
            eepAddr = 0x1EC0;
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.WriteStep1:
                            if (eepAddr == 0x1EC0)
                            {
                                sP.Write(reads, 0, 4);
                                flagRetry = false;
                                timer.Start();
                                state = STATE.ReadStep2;
                            }
                            else
                            {
                                if (eepAddr == 0x1EE0)
                                {
                                    byte[] tempMsg1 = ASCIIEncoding.GetEncoding("ASCII").GetBytes(theRadioData.pwrOnMsgLine1);
                                    byte[] tempMsg2 = ASCIIEncoding.GetEncoding("ASCII").GetBytes(theRadioData.pwrOnMsgLine2);
                                    // The padding left on each 7-byte line; half of it, rounded
                                    // down, goes before the text and the rest after it. Example:
                                    // "HI" gives 5, so 2 spaces, then "HI", then 3 spaces.
                                    int lenLine1 = 7 - tempMsg1.Length;
                                    int lenLine2 = 7 - tempMsg2.Length;

                                    // Only an empty string leaves the full 7 as padding, and that
                                    // line is written as seven spaces. A string longer than 7
                                    // makes the padding negative, and integer division shifts the
                                    // copy: for 9 characters the offset is -1, so characters 1 to
                                    // 7 are written.
                                    if (lenLine1 < 7)
                                    {
                                        for (int i = 0; i < 7; i++)
                                        {
                                            if (i < (lenLine1 / 2))
                                            {
                                                writes[i + 4] = 0x20;
                                            }
                                            else if (i < ((lenLine1 / 2) + tempMsg1.Length))
                                            {
                                                writes[i + 4] = tempMsg1[i - (lenLine1 / 2)];
                                            }
                                            else
                                            {
                                                writes[i + 4] = 0x20;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < 7; i++)
                                        {
                                            writes[i + 4] = 0x20;
                                        }
                                    }

                                    if (lenLine2 < 7)
                                    {
                                        for (int i = 0; i < 7; i++)
                                        {
                                            if (i < (lenLine2 / 2))
                                            {
                                                writes[i + 4 + 7] = 0x20;
                                            }
                                            else if (i < ((lenLine2 / 2) + tempMsg2.Length))
                                            {
                                                writes[i + 4 + 7] = tempMsg2[i - (lenLine2 / 2)];
                                            }
                                            else
                                            {
                                                writes[i + 4 + 7] = 0x20;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < 7; i++)
                                        {
                                            writes[i + 4 + 7] = 0x20;
                                        }
                                    }
                                }
                                // Sends 36 bytes, the header plus 32 data bytes; row bytes 14 and
                                // 15 keep the values read back, and the last 16 bytes stay 0xFF.
                                sP.Write(writes, 0, writes[3] + 4);
                                timer.Start();
                                state = STATE.WriteStep2;
                            }
                            break;
                        case STATE.WriteStep2:
                            // Any byte other than 0x06 is consumed and ignored; the running timer
                            // then brings a resend.
                            if (sP.BytesToRead >= 1)
                            {
                                sP.Read(bufForData, 0, 1);
                                if (bufForData[0] == 0x06)
                                {
                                    timer.Stop();
                                    resetRetryCount();
                                    // eepAddr is 0x1EE0 here, so the else branch ends the session
                                    // with 'E'; the other branch would move 32 bytes on and
                                    // restore writes from writed for another block.
                                    if (eepAddr < 0x1EC0)
                                    {
                                        eepAddr += writed[3];
                                        for (int i = 0; i < writed.Length; i++)
                                        {
                                            writes[i] = writed[i];
                                        }
                                        writes[1] = (byte)(eepAddr >> 8);
                                        writes[2] = (byte)(eepAddr);
                                        state = STATE.WriteStep1;

                                    }
                                    else
                                    {
                                        flagTransmitting = false;
                                        sP.WriteByte((byte)'E');
                                        return true;
                                    }
                                }
                            }
                            break;

                        // The same reply check as in ReadCHData, but only row 2 is used: its 16
                        // bytes go into writes[4..19], and eepAddr becomes 0x1EE0 so WriteStep1
                        // next builds and sends the write.
                        case STATE.ReadStep2:
                            if (sP.BytesToRead >= (reads[3] + 4))
                            {
                                sP.Read(bufForData, 0, reads[3] + 4);
                                if ((bufForData[1] == reads[1]) && (bufForData[2] == reads[2]))
                                {
                                    timer.Stop();
                                    resetRetryCount();
                                    byte[][] dataTemp = new byte[4][]{ new byte[16],
                                                                       new byte[16],
                                                                       new byte[16],
                                    new byte[16] };

                                    for (int i = 0; i < 16; i++)
                                    {
                                        dataTemp[0][i] = bufForData[i + 4];
                                        dataTemp[1][i] = bufForData[i + 4 + 16];
                                        dataTemp[2][i] = bufForData[i + 4 + 32];
                                        dataTemp[3][i] = bufForData[i + 4 + 48];
                                    }

                                    for (int i = 0; i < 16; i++)
                                    {
                                        writes[i + 4] = dataTemp[2][i];
                                    }

                                    eepAddr = 0x1EE0;
                                    state = STATE.WriteStep1;
                                }
                            }
                            break;
                    }

                }
                else
                {
                    // Going back to WriteStep1 resends whichever request is pending: the read
                    // while eepAddr is still 0x1EC0, or the rebuilt write once it is 0x1EE0.
                    if (timesOfRetry > 0)
                    {
                        timesOfRetry--;
                        flagRetry = false;
                        state = STATE.WriteStep1;
                    }
                    else
                    {
                        timer.Stop();
                        flagTransmitting = false;
                        return false;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Raised on a thread-pool thread, not on the polling thread; it only sets flagRetry and
        /// leaves the resend to whichever loop is running.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            flagRetry = true;
        }
    }

}
