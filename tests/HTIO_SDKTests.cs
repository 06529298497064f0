/*
 * Exercises the HTIO_SDK HART calls against modules whose loop currents are set through
 * stub_SetInput. Each test checks the call return codes against the library's error constants. A
 * module keeps its inputs and records between calls, so the order of setting inputs, clearing and
 * reading within a test is what produces the expected values.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;
using static WELNERIO.HTIO_SDK;

namespace WELNERIO.Tests
{
    // The stand-in's modules live on through the run, so each test has a slot of its own.
    public class HTIO_SDKTests
    {
        /// <summary>
        /// Sets the loop current a module sees on one channel. Every later read on that slot
        /// reflects it until it is set again.
        /// </summary>
        [DllImport("xpachart_ce.dll")]
        private static extern void stub_SetInput(short iAddr, byte ch, float mA);

        private static readonly IntPtr port = IntPtr.Zero;

        [Fact]
        public void IdentifiesModule()
        {
            char[] name = new char[32], version = new char[32];
            Assert.Equal(NOERR, hart_GetModuleName(port, SLOT0, name, 0, 100));
            Assert.Equal(NOERR, hart_GetFwVersion(port, SLOT0, version, 0, 100));
            Assert.NotEqual('\0', name[0]);
            Assert.NotEqual('\0', version[0]);
            Assert.True(hart_GetLibVer() > 0);
        }

        [Fact]
        public void FieldDeviceAnswersFrame()
        {
            HTFrame frame = new HTFrame();
            HTSendFrame[] sent = { frame.objHTSendFrame };
            HTRecvFrame[] received = { frame.objHTRecvFrame };
            // The request uses command 3 and carries 2 data bytes, with 0x22 at index 1. The
            // answer checked below returns delimiter 0x86, echoes the address and command, and
            // carries the same two data bytes.
            sent[0].delimeter = 0x82;
            sent[0].addr = new byte[] { 0x80, 1, 2, 3, 4 };
            sent[0].cmd = 3;
            sent[0].data[1] = 0x22;
            sent[0].SdataLen = 2;
            Assert.Equal(NOERR, hart_Send(port, SLOT1, sent, 3, 0, 100));
            Assert.Equal(NOERR, hart_Recv(port, SLOT1, received, 3, 0, 100));
            Assert.Equal(0x86, received[0].delimeter);
            Assert.Equal(sent[0].addr, received[0].addr);
            Assert.Equal(3, received[0].cmd);
            Assert.Equal(2, received[0].Rdatalen);
            Assert.Equal(0x22, received[0].data[1]);
        }

        [Fact]
        public void WatchdogTripsAndResets()
        {
            byte[] enabled = new byte[1], times = new byte[1];
            ushort[] status = new ushort[1];
            Assert.Equal(NOERR, hart_SetWDTConfig(port, SLOT2, 1, 3, 0, 100));
            hart_GetWDTConfig(port, SLOT2, enabled, times, 0, 100);
            Assert.Equal(new byte[] { 1, 3 }, new[] { enabled[0], times[0] });
            // The 800 ms wait has to outlast the watchdog configured above with 3. Otherwise the
            // status still reads 0.
            Thread.Sleep(800);
            Assert.Equal(NOERR, hart_GetWDTStatus(port, SLOT2, status, 0, 100));
            Assert.Equal(1, status[0]);
            Assert.Equal(NOERR, hart_RstWDTStatus(port, SLOT2, 0, 100));
            hart_GetWDTStatus(port, SLOT2, status, 0, 100);
            Assert.Equal(0, status[0]);
        }

        [Fact]
        public void CalibrationSetsZeroAndFull()
        {
            float[] value = new float[1];
            // Zero is captured at 4 mA and full scale at 12 mA. An input of 10 mA therefore lies
            // three quarters of the way through that span and reads as 0.75 × 20 = 15 mA.
            stub_SetInput(SLOT3, 2, 4);
            Assert.Equal(NOERR, hart_SetZeroCal(port, SLOT3, 2, 0, 100));
            stub_SetInput(SLOT3, 2, 12);
            Assert.Equal(NOERR, hart_SetFullCal(port, SLOT3, 2, 0, 100));
            stub_SetInput(SLOT3, 2, 10);
            hart_ReadChfVal(port, SLOT3, 2, value, 0, 100);
            Assert.Equal(15, value[0], 3);
        }

        [Fact]
        public void ReadsInputs()
        {
            float[] one = new float[1], all = new float[8];
            ushort[] oneHex = new ushort[1], allHex = new ushort[8];
            // Raw values map 0–20 mA onto 0–0xFFFF. So 4 mA gives 65535 × 4 / 20 = 13107 = 0x3333,
            // 12 mA gives 0x9999, 20 mA gives 0xFFFF, and untouched channels read 0.
            stub_SetInput(SLOT4, 0, 4);
            stub_SetInput(SLOT4, 1, 12);
            stub_SetInput(SLOT4, 7, 20);
            Assert.Equal(NOERR, hart_ReadChfVal(port, SLOT4, 1, one, 0, 100));
            Assert.Equal(12, one[0], 3);
            hart_ReadChhVal(port, SLOT4, 0, oneHex, 0, 100);
            Assert.Equal(0x3333, oneHex[0]);
            Assert.Equal(NOERR, hart_ReadAllfVal(port, SLOT4, all, 0, 100));
            Assert.Equal(new float[] { 4, 12, 0, 0, 0, 0, 0, 20 }, all);
            hart_ReadAllhVal(port, SLOT4, allHex, 0, 100);
            Assert.Equal(new ushort[] { 0x3333, 0x9999, 0, 0, 0, 0, 0, 0xFFFF }, allHex);
        }

        [Fact]
        public void RecordsKeepHighAndLowUntilCleared()
        {
            float[] one = new float[1], all = new float[8];
            ushort[] oneHex = new ushort[1], allHex = new ushort[8];
            stub_SetInput(SLOT5, 1, 8);
            // This clears the low record (selector 0) of channel 1 while the input is 8 mA, so it
            // restarts there. It later reads 0x6666, which is 8/20 of 0xFFFF. The high record,
            // selector 1, climbs to 16 mA and keeps that value after the input drops to 10.
            Assert.Equal(NOERR, hart_ClrChHLVal(port, SLOT5, 0, 1, 0, 100));
            stub_SetInput(SLOT5, 1, 16);
            stub_SetInput(SLOT5, 1, 10);
            Assert.Equal(NOERR, hart_ReadChHLfVal(port, SLOT5, 1, 1, one, 0, 100));
            Assert.Equal(16, one[0], 3);
            hart_ReadChHLhVal(port, SLOT5, 0, 1, oneHex, 0, 100);
            Assert.Equal(0x6666, oneHex[0]);
            hart_ReadAllChHLfVal(port, SLOT5, 1, all, 0, 100);
            Assert.Equal(new float[] { 0, 16, 0, 0, 0, 0, 0, 0 }, all);
            // Clearing every high record restarts each one at its present input. Channel 1 at 10
            // mA gives 32767.5, shown as 0x8000, and the other channels give 0.
            Assert.Equal(NOERR, hart_ClrAllChHLVal(port, SLOT5, 1, 0, 100));
            Assert.Equal(NOERR, hart_ReadAllChHLhVal(port, SLOT5, 1, allHex, 0, 100));
            Assert.Equal(new ushort[] { 0, 0x8000, 0, 0, 0, 0, 0, 0 }, allHex);
        }

        [Fact]
        public void ErrorsAreReportedWithLibraryCodes()
        {
            float[] value = new float[1];
            HTFrame frame = new HTFrame();
            frame.objHTSendFrame.SdataLen = 256;
            // A slot past SLOT7 gets no answer and times out. Channel 8, selector 2 and a 256-byte
            // data length are rejected as para_mismatch_er. A receive on SLOT6 with nothing sent
            // times out.
            Assert.Equal(timeout_er, hart_ReadChfVal(port, SLOT7 + 1, 0, value, 0, 100));
            Assert.Equal(para_mismatch_er, hart_ReadChfVal(port, SLOT6, 8, value, 0, 100));
            Assert.Equal(para_mismatch_er, hart_ReadChHLfVal(port, SLOT6, 2, 0, value, 0, 100));
            Assert.Equal(para_mismatch_er, hart_Send(port, SLOT6, new[] { frame.objHTSendFrame }, 0, 0, 100));
            Assert.Equal(timeout_er, hart_Recv(port, SLOT6, new[] { frame.objHTRecvFrame }, 0, 0, 100));
        }
    }
}
