/*
 * Declares managed mirrors of a native library's send and receive frame layouts, and P/Invoke
 * entry points into that library that return int status codes. HTFrame allocates each frame's
 * fixed-size arrays to the lengths their marshaling attributes expect, so the frames can be handed
 * to hart_Send and hart_Recv. Most entry points take the same trailing iCheckSum and wTimeout
 * arguments and deliver results through caller-supplied [In, Out] arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace WELNERIO
{
    
    /// <summary>
    /// Sequential layout fixes field order, so reordering fields changes the native image; with
    /// default packing the 263 leading bytes get one pad byte, putting SdataLen at offset 264 for a
    /// 266-byte struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
    public struct HTSendFrame
    {
        public byte preamble;
        public byte delimeter;
        /// <summary>
        /// When the struct is marshaled, the array must hold at least SizeConst elements; HTFrame
        /// supplies exactly 5.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] addr;
        public byte cmd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] data;
        public ushort SdataLen;
    };

    /// <summary>
    /// Same prefix as HTSendFrame, so Rdatalen also lands at offset 264 after one pad byte,
    /// response_code at 266, and the struct is 268 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,  CharSet=CharSet.Ansi)]
    public struct HTRecvFrame
    {
        public byte preamble;
        public byte delimeter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] addr;
        public byte cmd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] data;
        public ushort Rdatalen;
        public ushort response_code; 
    };


    /// <summary>
    /// Wraps one send and one receive frame so that a single allocation readies both for
    /// marshaling.
    /// </summary>
    public class HTFrame
    {
        /// <summary>
        /// These sizes must stay equal to the SizeConst values on the struct arrays, or marshaling
        /// the frames fails.
        /// </summary>
        public static readonly ushort HTADDR_SIZE = 5;
        public static readonly ushort HTDATA_SIZE = 255;
        public HTSendFrame objHTSendFrame;
        public HTRecvFrame objHTRecvFrame;
        /// <summary>
        /// A new struct has null arrays, and these assignments reach the fields in place because
        /// objHTSendFrame and objHTRecvFrame are fields, not properties.
        /// </summary>
        public HTFrame()
        {
            objHTSendFrame.addr = new byte[HTADDR_SIZE];
            objHTSendFrame.data = new byte[HTDATA_SIZE];
            objHTRecvFrame.addr = new byte[HTADDR_SIZE];
            objHTRecvFrame.data = new byte[HTDATA_SIZE];
        }

    }; 

    public class HTIO_SDK
    {
        private const string DLLName = "xpachart_ce.dll";
        //HTIO UDF ERR
        public const int NOERR = 0;
        /// <summary>
        /// The negative codes below run from -1 to -8, plus -98 and -99; the positive codes use
        /// separate values, so a caller can tell the two groups apart by sign.
        /// </summary>
        public const int _FORMATERROR = 50;
        public const int _FORMATNOTMATCH = 51;
        public const int _ResultStrCheckError = 12;
        public const int _UnderInputRange = 19;
        public const int _ExceedInputRange = 20;
        public const int impossible_er = -99;
        public const int para_mismatch_er = -98;
        public const int response_er = -8;
        public const int check_sum_er = -7;
        public const int rece_cmd_er = -6;
        public const int addr_burst_er = -5;
        public const int addr_master_er = -4;
        public const int delimiter_er = -3;
        public const int rdata_tooshort_er = -2;
        public const int timeout_er = -1;
        public const int RECEIVEING = 51;
        public const int _CmdError = 13;
        public const int CheckSumError = 7;
        //HTIO module slot
        public const int SLOT0 = 256;
        public const int SLOT1 = 257;
        public const int SLOT2 = 258;
        public const int SLOT3 = 259;
        public const int SLOT4 = 260;
        public const int SLOT5 = 261;
        public const int SLOT6 = 262;
        public const int SLOT7 = 263;
        public static readonly ushort HTADDR_SIZE = 5;
        public static readonly ushort HTDATA_SIZE = 255;
        /// <summary>
        /// The library is loaded on the first call to any of these methods; if it cannot be found,
        /// that call throws DllNotFoundException.
        /// </summary>
        [DllImport(DLLName)]
        public static extern int hart_GetModuleName(IntPtr bComPort, short iAddr, [In, Out]char[] InBuf, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_GetFwVersion(IntPtr bComPort, short iAddr, [In, Out]char[] InBuf, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_Send(IntPtr bComPort, short iAddr, [In, Out]HTSendFrame[] HTFrame,byte ch, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_Recv(IntPtr bComPort, short iAddr, [In, Out]HTRecvFrame[] HTFrame,byte ch, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_GetWDTStatus(IntPtr bComPort, short iAddr, [In, Out]ushort[] status, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_RstWDTStatus(IntPtr bComPort, short iAddr, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_GetWDTConfig(IntPtr bComPort, short iAddr, [In, Out]byte[] Enwdt, [In, Out]byte[] times, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_SetWDTConfig(IntPtr bComPort, short iAddr, byte Enwdt, byte times, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_SetZeroCal(IntPtr bComPort, short iAddr,byte ch, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_SetFullCal(IntPtr bComPort, short iAddr, byte ch, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ClrAllChHLVal(IntPtr bComPort, short iAddr, byte HLState, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ClrChHLVal(IntPtr bComPort, short iAddr,byte HLState, byte ch, short iCheckSum, ushort wTimeout);
        /// <summary>
        /// Single-value reads write into element 0 of the array, so the caller passes an array of
        /// at least one element, e.g. new float[1].
        /// </summary>
        [DllImport(DLLName)]
        public static extern int hart_ReadChHLfVal(IntPtr bComPort, short iAddr,byte HLState, byte ch, [In, Out]float[] fVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadChHLhVal(IntPtr bComPort, short iAddr, byte HLState, byte ch, [In, Out]ushort[] hVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadAllChHLfVal(IntPtr bComPort, short iAddr, byte HLState, [In, Out]float[] fVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadAllChHLhVal(IntPtr bComPort, short iAddr, byte HLState, [In, Out]ushort[] hVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadChfVal(IntPtr bComPort, short iAddr, byte ch, [In, Out]float[] fVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadChhVal(IntPtr bComPort, short iAddr, byte ch, [In, Out]ushort[] hVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadAllfVal(IntPtr bComPort, short iAddr, [In, Out]float[] fVal, short iCheckSum, ushort wTimeout);
        [DllImport(DLLName)]
        public static extern int hart_ReadAllhVal(IntPtr bComPort, short iAddr, [In, Out]ushort[] hVal, short iCheckSum, ushort wTimeout);
        /// <summary>
        /// Unlike the other entry points, this call takes no port, address or timeout and returns
        /// its result directly.
        /// </summary>
        [DllImport(DLLName)]
        public static extern int hart_GetLibVer();
    };
}
