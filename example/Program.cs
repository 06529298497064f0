using System;
using System.Globalization;
using System.Runtime.InteropServices;
using static WELNERIO.HTIO_SDK;

// Sets the currents given as arguments on channels 0, 1, 2, ... of the module in SLOT0, then reads
// the module back through HTIO_SDK.
IntPtr port = IntPtr.Zero;
for (int ch = 0; ch < args.Length; ch++)
{
    stub_SetInput(SLOT0, (byte)ch, float.Parse(args[ch], CultureInfo.InvariantCulture));
}
char[] name = new char[32], version = new char[32];
hart_GetModuleName(port, SLOT0, name, 0, 100);
hart_GetFwVersion(port, SLOT0, version, 0, 100);
Console.WriteLine($"{new string(name).TrimEnd('\0')}, firmware {new string(version).TrimEnd('\0')}, library {hart_GetLibVer()}");
float[] values = new float[8], high = new float[8], low = new float[8];
ushort[] hex = new ushort[8];
hart_ReadAllfVal(port, SLOT0, values, 0, 100);
hart_ReadAllhVal(port, SLOT0, hex, 0, 100);
hart_ReadAllChHLfVal(port, SLOT0, 1, high, 0, 100);
hart_ReadAllChHLfVal(port, SLOT0, 0, low, 0, 100);
for (int ch = 0; ch < 8; ch++)
{
    Console.WriteLine($"channel {ch}: {values[ch]} mA (0x{hex[ch]:X4}), high {high[ch]}, low {low[ch]}");
}

// The stand-in's field export: the sensor's current on a channel's loop.
[DllImport("xpachart_ce.dll")]
static extern void stub_SetInput(short iAddr, byte ch, float mA);
