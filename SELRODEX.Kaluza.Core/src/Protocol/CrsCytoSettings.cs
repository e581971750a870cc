/*
 * Defines the byte-exact layout of a binary settings block, so it can be marshalled field by field
 * in declaration order with no padding. With Pack = 1 the fields add up to 1304 bytes. That total
 * is 1024 for Compensation, 64 each for Voltages, IntegralGains and Discriminators, 48 for
 * LaserForDetector, 11 for the byte arrays, one byte for each bool, and four for every int and
 * uint.
 */
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Core.Protocol {
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class CrsCytoSettings {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public int[] Compensation;
        /// <summary>
        /// CXPParameter reads Voltages and IntegralGains by detector ID, checking the index against
        /// the array length first.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] Voltages;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] IntegralGains;
        public uint PulseGeneratorFrequency;
        /// <summary>
        /// Forward scatter attenuation (2 bytes)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public byte[] Attenuation;
        /// <summary>
        /// Marshalled as one byte instead of the default four-byte Win32 BOOL, which keeps the
        /// layout at 1304 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)] public bool PulseGeneratorActive;
        /// <summary>
        /// Laser sequence (3 bytes)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] LaserActive;
        /// <summary>
        /// Shutter/light block (3 bytes)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] LaserShutter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] Reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public int[] LaserForDetector;
        public int SamplePressure;
        public int SheathPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public int[] Discriminators;
        public int SignalTrigger;
        public int RunTimeNeeded;
        [MarshalAs(UnmanagedType.I1)] public bool FSCollectionWide;
        [MarshalAs(UnmanagedType.I1)] public bool FSNDWide;
        [MarshalAs(UnmanagedType.I1)] public bool FSNDEnable;
        [MarshalAs(UnmanagedType.I1)] public bool SSNDEnable;
        public int FlowRate;
    };//end struct

}//end namespace
