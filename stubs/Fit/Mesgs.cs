// Stand-in for the FIT SDK (Dynastream.Fit): the profile types and messages SessionData writes,
// with the global message numbers, field numbers, base types and scales of the FIT Profile.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dynastream.Fit
{
    public enum File : byte { Activity = 4 }
    public enum Manufacturer : ushort { Development = 255 }
    public enum Sport : byte { Generic = 0, Cycling = 2 }
    public enum SubSport : byte { Generic = 0 }

    /// <summary>A message: its global number and the fields set so far (raw values, by field number).</summary>
    public class Mesg
    {
        // FIT base types used here: enum, uint8, uint16, uint32.
        public const byte Enum = 0x00, UInt8 = 0x02, UInt16 = 0x84, UInt32 = 0x86;

        public ushort Num { get; }
        internal readonly SortedDictionary<byte, (byte Type, ulong Raw)> Fields = new SortedDictionary<byte, (byte, ulong)>();

        protected Mesg(ushort num) { Num = num; }

        internal static byte SizeOf(byte type) => type == UInt32 ? (byte)4 : type == UInt16 ? (byte)2 : (byte)1;

        internal string Layout() => string.Join(",", Fields.Select(f => f.Key + ":" + f.Value.Type));

        /// <summary>Stores (value * scale - offset) as the raw value, rounded and held inside the valid range
        /// (the all-ones invalid value excluded); a value that is not a number leaves the field unset.</summary>
        protected void Set(byte field, byte type, double value, double scale = 1, double offset = 0)
        {
            if (double.IsNaN(value)) { Fields.Remove(field); return; }
            double max = Math.Pow(2, 8 * SizeOf(type)) - 2;
            Fields[field] = (type, (ulong)Math.Clamp(Math.Round(value * scale - offset), 0, max));
        }

        protected void SetTime(byte field, DateTime value) => Set(field, UInt32, value.GetTimeStamp());
    }

    public class FileIdMesg : Mesg
    {
        public FileIdMesg() : base(0) { }
        public void SetType(File value) => Set(0, Enum, (byte)value);
        public void SetManufacturer(ushort value) => Set(1, UInt16, value);
        public void SetProduct(ushort value) => Set(2, UInt16, value);
        public void SetTimeCreated(DateTime value) => SetTime(4, value);
    }

    public class DeviceInfoMesg : Mesg
    {
        public DeviceInfoMesg() : base(23) { }
        public void SetTimestamp(DateTime value) => SetTime(253, value);
        public void SetManufacturer(ushort value) => Set(2, UInt16, value);
    }

    public class SportMesg : Mesg
    {
        public SportMesg() : base(12) { }
        public void SetSport(Sport value) => Set(0, Enum, (byte)value);
        public void SetSubSport(SubSport value) => Set(1, Enum, (byte)value);
    }

    public class RecordMesg : Mesg
    {
        public RecordMesg() : base(20) { }
        public void SetTimestamp(DateTime value) => SetTime(253, value);
        public void SetHeartRate(byte bpm) => Set(3, UInt8, bpm);
        public void SetCadence(byte rpm) => Set(4, UInt8, rpm);
        public void SetDistance(float meters) => Set(5, UInt32, meters, 100);
        public void SetSpeed(float metersPerSecond) => Set(6, UInt16, metersPerSecond, 1000);
        public void SetPower(ushort watts) => Set(7, UInt16, watts);
    }

    public class LapMesg : Mesg
    {
        public LapMesg() : base(19) { }
        public void SetTimestamp(DateTime value) => SetTime(253, value);
        public void SetStartTime(DateTime value) => SetTime(2, value);
        public void SetTotalElapsedTime(float seconds) => Set(7, UInt32, seconds, 1000);
        public void SetTotalTimerTime(float seconds) => Set(8, UInt32, seconds, 1000);
        public void SetTotalDistance(float meters) => Set(9, UInt32, meters, 100);
        public void SetSport(Sport value) => Set(25, Enum, (byte)value);
    }

    public class SessionMesg : Mesg
    {
        public SessionMesg() : base(18) { }
        public void SetTimestamp(DateTime value) => SetTime(253, value);
        public void SetStartTime(DateTime value) => SetTime(2, value);
        public void SetSport(Sport value) => Set(5, Enum, (byte)value);
        public void SetSubSport(SubSport value) => Set(6, Enum, (byte)value);
        public void SetTotalElapsedTime(float seconds) => Set(7, UInt32, seconds, 1000);
        public void SetTotalTimerTime(float seconds) => Set(8, UInt32, seconds, 1000);
        public void SetTotalDistance(float meters) => Set(9, UInt32, meters, 100);
        public void SetAvgSpeed(float metersPerSecond) => Set(14, UInt16, metersPerSecond, 1000);
        public void SetMaxSpeed(float metersPerSecond) => Set(15, UInt16, metersPerSecond, 1000);
        public void SetAvgHeartRate(byte bpm) => Set(16, UInt8, bpm);
        public void SetMaxHeartRate(byte bpm) => Set(17, UInt8, bpm);
        public void SetAvgPower(ushort watts) => Set(20, UInt16, watts);
        public void SetMaxPower(ushort watts) => Set(21, UInt16, watts);
        public void SetFirstLapIndex(ushort index) => Set(25, UInt16, index);
        public void SetNumLaps(ushort count) => Set(26, UInt16, count);
    }

    public class ActivityMesg : Mesg
    {
        public ActivityMesg() : base(34) { }
        public void SetTimestamp(DateTime value) => SetTime(253, value);
        public void SetTotalTimerTime(float seconds) => Set(0, UInt32, seconds, 1000);
    }
}
