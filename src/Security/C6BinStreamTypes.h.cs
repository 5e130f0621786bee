/*
 * Describes a fixed 512-byte binary record as a struct whose fields sit at explicit byte offsets,
 * so it can be marshaled field for field to and from unmanaged memory. Every field takes four
 * bytes when marshaled: enums and integers as 32-bit values, and each bool as a 4-byte BOOL. They
 * are laid out back to back at offsets 0 through 304. An Equals overload decides equality by
 * comparing most of these fields one by one.
 */
using System;
using System.Runtime.InteropServices;
using Ixmebex.Generic.BinaryStreamHelpers;

namespace Ixmebex.Security
{
    /// <summary>
    /// Size = 512 fixes the marshaled size at 512 bytes, although the last field ends at byte 308.
    /// Bytes 308 to 511 belong to no field. A new field would take the next free offset, 308, and
    /// must end at or below 512.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 512)]
    public struct DeNovo
    {
        /// <summary>
        /// Each trailing comment repeats the FieldOffset value, so both must change together. With
        /// LayoutKind.Explicit the compiler accepts overlapping offsets, so a wrong offset makes
        /// two fields share bytes instead of failing.
        /// </summary>
        [FieldOffset(  0), MarshalAs(UnmanagedType.I4)] public eProductMapType eType; // 0		
        /// <summary>
        /// Version and ExpiryCountDown are unsigned 32-bit values, from 0 to 4,294,967,295.
        /// </summary>
        [FieldOffset(  4), MarshalAs(UnmanagedType.U4)] public UInt32           Version; // 4		
        [FieldOffset(  8), MarshalAs(UnmanagedType.I4)] public eDeNovoProductType DeNovoType; // 8		
        [FieldOffset( 12), MarshalAs(UnmanagedType.I4)] public eKeyType         DeNovoKeyType; // 12		
        [FieldOffset( 16), MarshalAs(UnmanagedType.U4)] public UInt32           ExpiryCountDown; // 16		
        /// <summary>
        /// UnmanagedType.Bool marshals each flag as a 4-byte integer, where 0 is false and any
        /// nonzero value is true. That is why each flag advances the offset by 4, for example LUSBL
        /// at 20 and Engineering at 24.
        /// </summary>
        [FieldOffset( 20), MarshalAs(UnmanagedType.Bool)] public bool           LUSBL; // 20		
        [FieldOffset( 24), MarshalAs(UnmanagedType.Bool)] public bool           Engineering; // 24		
        [FieldOffset( 28), MarshalAs(UnmanagedType.Bool)] public bool           DualRedundant; // 28		
        [FieldOffset( 32), MarshalAs(UnmanagedType.Bool)] public bool           MRAMS; // 32		
        [FieldOffset( 36), MarshalAs(UnmanagedType.Bool)] public bool           Geodesy; // 36		
        [FieldOffset( 40), MarshalAs(UnmanagedType.Bool)] public bool           RemoteControl; // 40		
        /// <summary>
        /// ExpiryInfo and Status are signed 32-bit values. Unlike the UInt32 fields around them,
        /// they can hold negative numbers.
        /// </summary>
        [FieldOffset( 44), MarshalAs(UnmanagedType.I4)] public Int32            ExpiryInfo; // 44		
        [FieldOffset( 48), MarshalAs(UnmanagedType.I4)] public Int32            Status; // 48		
        [FieldOffset( 52), MarshalAs(UnmanagedType.Bool)] public bool           ThirdPartyAttitude; // 52		
        [FieldOffset( 56), MarshalAs(UnmanagedType.Bool)] public bool           DPINS; // 56		
        /// <summary>
        /// ExpiryType sits among the flags rather than next to the other expiry fields at 16 and
        /// 44. Its place is set by its offset, not by grouping.
        /// </summary>
        [FieldOffset( 60), MarshalAs(UnmanagedType.I4)] public eExpiryType     ExpiryType; // 60		
        [FieldOffset( 64), MarshalAs(UnmanagedType.Bool)] public bool           Survey; // 64		
        [FieldOffset( 68), MarshalAs(UnmanagedType.Bool)] public bool           RiserProfiling; // 68		
        [FieldOffset( 72), MarshalAs(UnmanagedType.Bool)] public bool           SubseaINS; // 72		
        [FieldOffset( 76), MarshalAs(UnmanagedType.Bool)] public bool           Replay; // 76		
        [FieldOffset( 80), MarshalAs(UnmanagedType.Bool)] public bool           Reprocess; // 80		
        [FieldOffset( 84), MarshalAs(UnmanagedType.Bool)] public bool           LBL; // 84		
        [FieldOffset( 88), MarshalAs(UnmanagedType.Bool)] public bool           MultiUser; // 88		
        [FieldOffset( 92), MarshalAs(UnmanagedType.Bool)] public bool           RawData; // 92		
        [FieldOffset( 96), MarshalAs(UnmanagedType.Bool)] public bool           HPRBcn; // 96		
        [FieldOffset(100), MarshalAs(UnmanagedType.Bool)] public bool           PCSerialPorts; // 100		
        /// <summary>
        /// MaxRange and MaxTargets are unsigned 32-bit limits and cannot hold negative values.
        /// </summary>
        [FieldOffset(104), MarshalAs(UnmanagedType.U4)] public UInt32           MaxRange; // 104		
        [FieldOffset(108), MarshalAs(UnmanagedType.U4)] public UInt32           MaxTargets; // 108		
        [FieldOffset(112), MarshalAs(UnmanagedType.Bool)] public bool           C6Beacon; // 112		
        [FieldOffset(116), MarshalAs(UnmanagedType.Bool)] public bool           C5Beacon; // 116		
        [FieldOffset(120), MarshalAs(UnmanagedType.Bool)] public bool           DPT6Beacon; // 120		
        [FieldOffset(124), MarshalAs(UnmanagedType.Bool)] public bool           DPTBeacon; // 124		
        [FieldOffset(128), MarshalAs(UnmanagedType.Bool)] public bool           DPT6iBeacon; // 128		
        [FieldOffset(132), MarshalAs(UnmanagedType.Bool)] public bool           DPTiBeacon; // 132		
        [FieldOffset(136), MarshalAs(UnmanagedType.Bool)] public bool           GC6Beacon; // 136		
        [FieldOffset(140), MarshalAs(UnmanagedType.Bool)] public bool           GC5Beacon; // 140		
        [FieldOffset(144), MarshalAs(UnmanagedType.Bool)] public bool           WSM6Beacon; // 144		
        [FieldOffset(148), MarshalAs(UnmanagedType.Bool)] public bool           WSM6PlusBeacon; // 148		
        [FieldOffset(152), MarshalAs(UnmanagedType.Bool)] public bool           WSMBeacon; // 152		
        [FieldOffset(156), MarshalAs(UnmanagedType.Bool)] public bool           WMTBeacon; // 156		
        [FieldOffset(160), MarshalAs(UnmanagedType.Bool)] public bool           PVTBeacon; // 160		
        [FieldOffset(164), MarshalAs(UnmanagedType.Bool)] public bool           NanoBeacon; // 164		
        [FieldOffset(168), MarshalAs(UnmanagedType.Bool)] public bool           SSTBeacon; // 168		
        [FieldOffset(172), MarshalAs(UnmanagedType.Bool)] public bool           OBCBeacon; // 172		
        [FieldOffset(176), MarshalAs(UnmanagedType.Bool)] public bool           PGTBeacon; // 176		
        [FieldOffset(180), MarshalAs(UnmanagedType.Bool)] public bool           AODCBeacon; // 180		
        [FieldOffset(184), MarshalAs(UnmanagedType.Bool)] public bool           ChartBackdrops; // 184		
        [FieldOffset(188), MarshalAs(UnmanagedType.Bool)] public bool           BPTBeacon; // 188		
        [FieldOffset(192), MarshalAs(UnmanagedType.Bool)] public bool           AvTrak2Beacon; // 192		
        [FieldOffset(196), MarshalAs(UnmanagedType.Bool)] public bool           AvTrak6Beacon; // 196		
        [FieldOffset(200), MarshalAs(UnmanagedType.Bool)] public bool           USBL; // 200		
        [FieldOffset(204), MarshalAs(UnmanagedType.Bool)] public bool           RovNav6Beacon; // 204		
        [FieldOffset(208), MarshalAs(UnmanagedType.Bool)] public bool           RovNav5Beacon; // 208		
        [FieldOffset(212), MarshalAs(UnmanagedType.Bool)] public bool           FrequencyBandLMF; // 212		
        [FieldOffset(216), MarshalAs(UnmanagedType.Bool)] public bool           FrequencyBandMF; // 216		
        [FieldOffset(220), MarshalAs(UnmanagedType.Bool)] public bool           FrequencyBandHF; // 220		
        [FieldOffset(224), MarshalAs(UnmanagedType.Bool)] public bool           OBC; // 224		
        [FieldOffset(228), MarshalAs(UnmanagedType.Bool)] public bool           LockJobInTracking; // 228		
        /// <summary>
        /// MaxVehicleNum and MaxTcvrNum are two more unsigned 32-bit values placed between flags,
        /// at 232 and 236.
        /// </summary>
        [FieldOffset(232), MarshalAs(UnmanagedType.U4)] public UInt32           MaxVehicleNum; // 232		
        [FieldOffset(236), MarshalAs(UnmanagedType.U4)] public UInt32           MaxTcvrNum; // 236		
        [FieldOffset(240), MarshalAs(UnmanagedType.Bool)] public bool           SingleJobOnly; // 240		
        [FieldOffset(244), MarshalAs(UnmanagedType.Bool)] public bool           DP; // 244		
        [FieldOffset(248), MarshalAs(UnmanagedType.Bool)] public bool           ShowReferenceFrames; // 248		
        [FieldOffset(252), MarshalAs(UnmanagedType.Bool)] public bool           WRTBeacon; // 252		
        [FieldOffset(256), MarshalAs(UnmanagedType.Bool)] public bool           PGT6Beacon; // 256		
        [FieldOffset(260), MarshalAs(UnmanagedType.Bool)] public bool           C6MegaBeacon; // 260		
        [FieldOffset(264), MarshalAs(UnmanagedType.Bool)] public bool           SST6Beacon; // 264		
        [FieldOffset(268), MarshalAs(UnmanagedType.Bool)] public bool           TelemetryTracking; // 268		
        [FieldOffset(272), MarshalAs(UnmanagedType.Bool)] public bool           DPFixedFlag; // 272		
        [FieldOffset(276), MarshalAs(UnmanagedType.Bool)] public bool           LRTBeacon; // 276		
        [FieldOffset(280), MarshalAs(UnmanagedType.Bool)] public bool           C6NanoTransponder; // 280		
        [FieldOffset(284), MarshalAs(UnmanagedType.Bool)] public bool           OfficeVariant; // 284		
        [FieldOffset(288), MarshalAs(UnmanagedType.Bool)] public bool           PanPort; // 288		
        [FieldOffset(292), MarshalAs(UnmanagedType.Bool)] public bool           DMBeacon; // 292		
        [FieldOffset(296), MarshalAs(UnmanagedType.Bool)] public bool           RemoteMonitoring; // 296		
        [FieldOffset(300), MarshalAs(UnmanagedType.Bool)] public bool           UDP; // 300		
        /// <summary>
        /// The last mapped field, occupying bytes 304 to 307 of the 512.
        /// </summary>
        [FieldOffset(304), MarshalAs(UnmanagedType.Bool)] public bool           DeploymentMachine; // 304		

        /// <summary>
        /// Compares the two values field by field with ==, and p arrives as a copy because DeNovo
        /// is a struct. This is an overload taking DeNovo, not an override of object.Equals. Calls
        /// made through object, and collections that rely on object.Equals, do not reach it.
        /// </summary>
        public bool Equals(DeNovo p)
        {
            bool ret = false;
            // The && chain stops at the first mismatch. ExpiryInfo, Status, DP and OfficeVariant
            // are not in the chain, so two values that differ only in those fields compare as
            // equal.
            if (eType == p.eType &&
            Version == p.Version &&
            DeNovoType == p.DeNovoType &&
            DeNovoKeyType == p.DeNovoKeyType &&
            ExpiryCountDown == p.ExpiryCountDown &&
            LUSBL == p.LUSBL &&
            Engineering == p.Engineering &&
            DualRedundant == p.DualRedundant &&
            MRAMS == p.MRAMS &&
            Geodesy == p.Geodesy &&
            RemoteControl == p.RemoteControl &&
            ThirdPartyAttitude == p.ThirdPartyAttitude &&
            DPINS == p.DPINS &&
            ExpiryType == p.ExpiryType &&
            Survey == p.Survey &&
            RiserProfiling == p.RiserProfiling &&
            SubseaINS == p.SubseaINS &&
            Replay == p.Replay &&
            Reprocess == p.Reprocess &&
            LBL == p.LBL &&
            MultiUser == p.MultiUser &&
            RawData == p.RawData &&
            HPRBcn == p.HPRBcn &&
            PCSerialPorts == p.PCSerialPorts &&
            MaxRange == p.MaxRange &&
            MaxTargets == p.MaxTargets &&
            C6Beacon == p.C6Beacon &&
            C5Beacon == p.C5Beacon &&
            DPT6Beacon == p.DPT6Beacon &&
            DPTBeacon == p.DPTBeacon &&
            DPT6iBeacon == p.DPT6iBeacon &&
            DPTiBeacon == p.DPTiBeacon &&
            GC6Beacon == p.GC6Beacon &&
            GC5Beacon == p.GC5Beacon &&
            WSM6Beacon == p.WSM6Beacon &&
            WSM6PlusBeacon == p.WSM6PlusBeacon &&
            WSMBeacon == p.WSMBeacon &&
            WMTBeacon == p.WMTBeacon &&
            PVTBeacon == p.PVTBeacon &&
            NanoBeacon == p.NanoBeacon &&
            SSTBeacon == p.SSTBeacon &&
            OBCBeacon == p.OBCBeacon &&
            PGTBeacon == p.PGTBeacon &&
            AODCBeacon == p.AODCBeacon &&
            ChartBackdrops == p.ChartBackdrops &&
            BPTBeacon == p.BPTBeacon &&
            AvTrak2Beacon == p.AvTrak2Beacon &&
            AvTrak6Beacon == p.AvTrak6Beacon &&
            USBL == p.USBL &&
            RovNav6Beacon == p.RovNav6Beacon &&
            RovNav5Beacon == p.RovNav5Beacon &&
            FrequencyBandLMF == p.FrequencyBandLMF &&
            FrequencyBandMF == p.FrequencyBandMF &&
            FrequencyBandHF == p.FrequencyBandHF &&
            OBC == p.OBC &&
            LockJobInTracking == p.LockJobInTracking &&
            MaxVehicleNum == p.MaxVehicleNum &&
            MaxTcvrNum == p.MaxTcvrNum &&
            SingleJobOnly == p.SingleJobOnly &&
            ShowReferenceFrames == p.ShowReferenceFrames &&
            WRTBeacon == p.WRTBeacon &&
            PGT6Beacon == p.PGT6Beacon &&
            C6MegaBeacon == p.C6MegaBeacon &&
            SST6Beacon == p.SST6Beacon &&
            TelemetryTracking == p.TelemetryTracking &&
            DPFixedFlag == p.DPFixedFlag &&
            LRTBeacon == p.LRTBeacon &&
            C6NanoTransponder == p.C6NanoTransponder &&
            PanPort == p.PanPort &&
            DMBeacon == p.DMBeacon &&
            RemoteMonitoring == p.RemoteMonitoring &&
            UDP == p.UDP &&
            DeploymentMachine == p.DeploymentMachine)
            {
                ret = true;
            }
                // The result stays false unless every comparison in the chain held.
                return ret;
        }
    }
}
