/*
 * Declares the kernel32 imports for memory status, uptime and CPU time counters, with sequential
 * layouts that match the native structures field by field.
 */
using System.Runtime.InteropServices;

namespace BravoTo.Services;

/// <summary>
/// SystemMonitorService'in kullandığı kernel32 çağrıları (bellek durumu, açık kalma süresi, CPU zamanları).
/// </summary>
internal static class WindowsApi
{
    /// <summary>
    /// A class rather than a struct, so it is passed by reference and [In, Out] copies the results
    /// back. The native call needs dwLength set first, which the constructor does.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;

        public MEMORYSTATUSEX()
        {
            dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>();
        }
    }

    /// <summary>
    /// One 64-bit count split in two halves; combine as ((ulong)high &lt;&lt; 32) | low. Values are
    /// in units of 100 nanoseconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

    /// <summary>
    /// Milliseconds since boot in 64 bits, so the value does not wrap after about 49.7 days.
    /// </summary>
    [DllImport("kernel32.dll")]
    public static extern ulong GetTickCount64();

    /// <summary>
    /// Kernel time includes idle time, so CPU use between two samples is 1 minus the idle delta
    /// divided by the sum of the kernel and user deltas.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetSystemTimes(out FILETIME lpIdleTime, out FILETIME lpKernelTime, out FILETIME lpUserTime);
}
