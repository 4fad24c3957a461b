// Stand-in for the touch-panel controller behind USB HID: no device can be had here, so this class
// simulates one. It answers what Write_Protocol / CDC_Protocol send and computes
// every reply from the request and its simulated panel: MCU IXBENIX2510, 20 sense x 15 drive
// channels wired to RX pins 4..23 and TX pins 3..17, raw values that follow the settings written
// with 0xFA (gain, BK count, TDF, pulse width) plus small noise. Open frames (0x0C) cover the
// TX/RX range last written with 0xFA (channel enable 1); only the wired nodes differ there.
// The panel is touched (rods or a finger on it) while a file named "panel-touched" exists in the
// program's folder; a file named "no-device" there makes FindTheHid find no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Global;

namespace KK_USB
{
    public class USBHID
    {
        public bool MyDeviceDetected;

        private const byte REPORT_ID = 0x03;
        private const int RX_PIN_START = 4, RX_PIN_END = 23, TX_PIN_START = 3, TX_PIN_END = 17;
        private const int SENSE_NB = RX_PIN_END - RX_PIN_START + 1, DRIVE_NB = TX_PIN_END - TX_PIN_START + 1;

        private readonly object objLock = new object();
        private readonly Queue<byte[]> quReports = new Queue<byte[]>();
        private bool bolHanded;                  // a report went to the reader, which has not come back yet
        private readonly Random rndNoise = new Random();
        // Settings in the layout of the 0xFA 01 reply, bytes 4..25 (the 0xFA 00 request has them at 8..29)
        private readonly byte[] abSet = new byte[26];
        private byte u8State;                    // data state of the last 0xF3
        private readonly byte[] abStateArg = new byte[4];

        public USBHID()
        {
            byte[] abInit = { 73, 0, 73, 0, 12, 4, 4, 4, 4, 4, 4, 2, 2, 2, 20, 0, 20, 0, TX_PIN_START, TX_PIN_END, RX_PIN_START, RX_PIN_END };
            Array.Copy(abInit, 0, abSet, 4, abInit.Length);
        }

        public bool FindTheHid(IntPtr hWnd)
        {
            MyDeviceDetected = !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "no-device"));
            if (MyDeviceDetected)
            {
                Global_Variable.gu8ReportID = REPORT_ID;
                Global_Variable.gs16UsbDeviceVID = 0x222A;
                Global_Variable.gs16UsbDevicePID = 0x0001;
            }
            return MyDeviceDetected;
        }

        /// <summary>
        /// Queues the replies to the request; returns once the reader has taken and decoded them
        /// (Read_Cmd has run), so a waiter sees the decoded globals.
        /// </summary>
        public bool WriteDevice(ref byte[] buf)
        {
            if (!MyDeviceDetected)
            {
                return false;
            }
            lock (objLock)
            {
                byte[] abReq = (byte[])buf.Clone();
                List<byte[]> lstReplies = Answer(abReq);
                lstReplies.ForEach(quReports.Enqueue);
                Monitor.PulseAll(objLock);
                int s32Start = Environment.TickCount;
                // The dummy 0x40 only wakes the reader, which may then end without coming back
                while (lstReplies.Count > 0 && abReq[4] != 0x40 && (quReports.Count > 0 || bolHanded)
                    && Environment.TickCount - s32Start < Global_Variable.ReadTimeOut)
                {
                    Monitor.Wait(objLock, 50);
                }
            }
            return true;
        }

        public bool ReadDevice()
        {
            lock (objLock)
            {
                bolHanded = false;      // the report handed out last time has been decoded
                Monitor.PulseAll(objLock);
                int s32Start = Environment.TickCount;
                while (quReports.Count == 0)
                {
                    if (Environment.TickCount - s32Start > 1000)
                    {
                        Global_Variable.gabReadBuffer[0] = (byte)(REPORT_ID ^ 0xFF);
                        return false;
                    }
                    Monitor.Wait(objLock, 50);
                }
                Array.Copy(quReports.Dequeue(), Global_Variable.gabReadBuffer, 64);
                bolHanded = true;
                return true;
            }
        }

        private List<byte[]> Answer(byte[] abReq)
        {
            List<byte[]> lstReplies = new List<byte[]>();
            if (abReq[1] != 0xA3)
            {
                return lstReplies;      // 0xF1 engineer, 0xF2 test mode, 0xA1 bridge: no reply
            }
            byte u8Cmd = abReq[4];
            if (u8Cmd == 0xF3)
            {
                u8State = abReq[5];
                Array.Copy(abReq, 8, abStateArg, 0, 4);
            }
            else if (u8Cmd == 0xFA && abReq[5] == 0x00)
            {
                Array.Copy(abReq, 8, abSet, 4, abReq[7] == 1 ? 22 : 18);
            }
            if (abReq[3] == 0)
            {
                return lstReplies;
            }
            byte[] ab = Reply(u8Cmd, abReq[5]);
            switch (u8Cmd)
            {
                case 0x20:
                    PutU16(ab, 4, 1920);
                    PutU16(ab, 6, 1080);
                    ab[8] = SENSE_NB;
                    ab[9] = DRIVE_NB;
                    break;
                case 0x43:
                    ab[4] = 0x02; ab[5] = 0x05; ab[6] = 0x10; ab[7] = 0x03;
                    break;
                case 0x42:
                    ab[4] = 0x03; ab[5] = 0x02; ab[6] = 0x00;
                    break;
                case 0x61:
                    PutU16(ab, 4, 0x2510);
                    break;
                case 0x25:
                    ab[4] = 0x80;       // auto tuning supported
                    ab[7] = 0x08;       // self tuning supported
                    break;
                case 0x80:
                    ab[4] = 0x50;       // ready
                    break;
                case 0xFA:
                    Array.Copy(abSet, 4, ab, 4, 22);
                    break;
                case 0xE6:
                    return StateReplies();
            }
            lstReplies.Add(ab);
            return lstReplies;
        }

        /// <summary>
        /// The answer to 0xE6 in the state of the last 0xF3.
        /// </summary>
        private List<byte[]> StateReplies()
        {
            bool bolTouch = File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panel-touched"));
            int s32Mc = U16(18), s32Sc = U16(20);
            double dMc = Signal(abSet[9], abSet[10], s32Mc, U16(4)), dScx = Signal(abSet[11], abSet[12], s32Sc, U16(6)), dScy = Signal(abSet[13], abSet[14], s32Sc, U16(6));
            List<int> lstVal = new List<int>();
            int s32Size = 2, s32Width = SENSE_NB;
            switch (u8State)
            {
                case 0x01:
                case 0x20:
                case 0x21:
                    s32Size = u8State == 0x01 ? 2 : 1;
                    for (int s32Y = 0; s32Y < DRIVE_NB; s32Y++)
                    {
                        for (int s32X = 0; s32X < SENSE_NB; s32X++)
                        {
                            lstVal.Add(u8State == 0x01 ? MutualRaw(s32X, s32Y, bolTouch, dMc)
                                : u8State == 0x20 ? Dac(abSet[15], abSet[9], (s32X + s32Y) % 5) : -Dac(abSet[15], abSet[10], s32X * s32Y % 5));
                        }
                    }
                    break;
                case 0x0C:
                    s32Width = Math.Max(1, abSet[25] - abSet[24] + 1);
                    for (int s32Tx = abSet[22]; s32Tx <= Math.Max(abSet[22], abSet[23]); s32Tx++)
                    {
                        for (int s32Rx = abSet[24]; s32Rx < abSet[24] + s32Width; s32Rx++)
                        {
                            bool bolWired = s32Rx >= RX_PIN_START && s32Rx <= RX_PIN_END && s32Tx >= TX_PIN_START && s32Tx <= TX_PIN_END;
                            lstVal.Add(800 + abStateArg[0] * (bolWired ? 40 : 2) + (s32Rx + s32Tx) % 7 + Noise(1));
                        }
                    }
                    break;
                case 0x04:
                case 0x22:
                case 0x23:
                    s32Size = u8State == 0x04 ? 2 : 1;
                    for (int i = 0; i < SENSE_NB + DRIVE_NB; i++)
                    {
                        bool bolX = i < SENSE_NB;
                        int s32I = bolX ? i : i - SENSE_NB, s32Bk = abSet[bolX ? 16 : 17], s32Rf = abSet[bolX ? 11 : 13];
                        double dSig = bolX ? dScx : dScy, dTouch = 0;
                        foreach (int s32C in bolX ? new[] { SENSE_NB / 4, 3 * SENSE_NB / 4 } : new[] { DRIVE_NB / 4, 3 * DRIVE_NB / 4 })
                        {
                            dTouch += bolTouch ? 300 * TouchDepth(abSet[bolX ? 11 : 13], abSet[bolX ? 12 : 14]) / (1 + (s32I - s32C) * (s32I - s32C)) : 0;
                        }
                        lstVal.Add(u8State == 0x04 ? (int)(1100 + 700 * dSig - 80 * (s32Bk - 2) + 30 * (s32I % 3) - dTouch) + Noise(1 + (int)(2 * dSig))
                            : (u8State == 0x22 ? 1 : -1) * Dac(s32Bk, s32Rf, s32I % 3));
                    }
                    return Frame(lstVal, s32Size, SENSE_NB, true);
                case 0x10:
                    byte[] abPeak = Reply(0xE6, 0);
                    PutU16(abPeak, 4, MutualRaw(Math.Min((int)abStateArg[0], SENSE_NB - 1), Math.Min((int)abStateArg[1], DRIVE_NB - 1), bolTouch, dMc));
                    PutU16(abPeak, 6, MutualRaw(Math.Min((int)abStateArg[2], SENSE_NB - 1), Math.Min((int)abStateArg[3], DRIVE_NB - 1), bolTouch, dMc));
                    return new List<byte[]> { abPeak };
                case 0x11:
                    byte[] abMin = Reply(0xE6, 0);
                    abMin[4] = (byte)(bolTouch ? Math.Min(255, 60 * dMc) : rndNoise.Next(4));
                    abMin[5] = (byte)(bolTouch ? Math.Min(255, 50 * dScx) : rndNoise.Next(4));
                    abMin[6] = (byte)(bolTouch ? Math.Min(255, 50 * dScy) : rndNoise.Next(4));
                    return new List<byte[]> { abMin };
            }
            return Frame(lstVal, s32Size, s32Width, false);
        }

        /// <summary>
        /// Cells s32Size bytes each from byte 6 (29 or 58 a report); [4] = row and [5] = column of
        /// the first cell, rows being s32Width wide. A self frame (S + D values) comes as rows 0 (X)
        /// and 1 (Y), where [5] is the index within the axis.
        /// </summary>
        private List<byte[]> Frame(List<int> lstVal, int s32Size, int s32Width, bool bolSelf)
        {
            List<byte[]> lstReplies = new List<byte[]>();
            int s32Per = 58 / s32Size;
            for (int k = 0; k < lstVal.Count; k += s32Per)
            {
                byte[] ab = Reply(0xE6, 0);
                ab[4] = (byte)(bolSelf ? Math.Min(k / s32Width, 1) : k / s32Width);
                ab[5] = (byte)(k - ab[4] * s32Width);
                for (int i = 0; i < s32Per && k + i < lstVal.Count; i++)
                {
                    ab[6 + i * s32Size] = (byte)lstVal[k + i];
                    if (s32Size == 2)
                    {
                        ab[7 + i * 2] = (byte)(lstVal[k + i] >> 8);
                    }
                }
                lstReplies.Add(ab);
            }
            return lstReplies;
        }

        /// <summary>
        /// Mutual raw of node (sense s32X, drive s32Y): about 2500 at the initial settings, lower
        /// around (S/4, D/4) and (3S/4, 3D/4) while touched; the farther node a little less so
        /// when TDF is short.
        /// </summary>
        private int MutualRaw(int s32X, int s32Y, bool bolTouch, double dSig)
        {
            double dRaw = 1200 + 1300 * dSig - 100 * (abSet[15] - 2) + 40 * ((s32X * 7 + s32Y * 3) % 5 - 2);
            for (int c = 1; bolTouch && c <= 3; c += 2)
            {
                int s32Cx = c * SENSE_NB / 4, s32Cy = c * DRIVE_NB / 4;
                double dFar = 1 - 2.0 * s32Cy / (DRIVE_NB * Math.Max(1, U16(18)));
                dRaw -= 450 * TouchDepth(abSet[9], abSet[10]) * dFar / (1 + (s32X - s32Cx) * (s32X - s32Cx) + (s32Y - s32Cy) * (s32Y - s32Cy));
            }
            return Math.Max(0, (int)dRaw + Noise(1 + (int)(36 * dSig / Math.Max(4, (int)abSet[8]))));
        }

        /// <summary>
        /// Signal scale, 1.0 at RF 4, RINT 4, TDF 20, pulse width 73; up with RF, TDF and pulse width,
        /// down with RINT.
        /// </summary>
        private static double Signal(int s32Rf, int s32Rint, int s32Tdf, int s32Txpw)
        {
            return (0.6 + 0.1 * Math.Max(1, s32Rf)) / (0.6 + 0.1 * Math.Max(1, s32Rint)) * (0.8 + 0.01 * Math.Min(s32Tdf, 40)) * Math.Max(1, s32Txpw) / 73.0;
        }

        /// <summary>
        /// Depth of a touch: up with the gain, and settling as the TDF (written last with 0xFA)
        /// grows, about 87 % of the full depth at TDF 20.
        /// </summary>
        private double TouchDepth(int s32Rf, int s32Rint)
        {
            return (0.6 + 0.1 * Math.Max(1, s32Rf)) / (0.6 + 0.1 * Math.Max(1, s32Rint)) * (1 - Math.Exp(-U16(18) / 10.0));
        }

        /// <summary>
        /// DAC magnitude, rising with the BK count and the gain.
        /// </summary>
        private static int Dac(int s32Bk, int s32Gain, int s32Spread)
        {
            return Math.Min(127, 20 * s32Bk + 4 * s32Gain + s32Spread);
        }

        private int Noise(int s32Amp)
        {
            return rndNoise.Next(-s32Amp, s32Amp + 1);
        }

        private int U16(int s32At)
        {
            return abSet[s32At] | abSet[s32At + 1] << 8;
        }

        private static void PutU16(byte[] ab, int s32At, int s32Val)
        {
            ab[s32At] = (byte)s32Val;
            ab[s32At + 1] = (byte)(s32Val >> 8);
        }

        private static byte[] Reply(byte u8Cmd, byte u8SubSub)
        {
            byte[] ab = new byte[64];
            ab[0] = REPORT_ID;
            ab[1] = 0xA3;
            ab[2] = u8Cmd;
            ab[3] = u8SubSub;
            return ab;
        }
    }
}
