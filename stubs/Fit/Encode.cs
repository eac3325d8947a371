// Stand-in for the FIT SDK (Dynastream.Fit): the encoder that writes a real FIT file
// (14-byte header, definition and data messages, little-endian, CRC-16 at the end).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

namespace Dynastream.Fit
{
    public enum ProtocolVersion { V10, V20 }

    public static class Fit
    {
        public const byte ProtocolVersion = 0x20; // 2.0, high nibble major, low nibble minor
        public const ushort ProfileVersion = 2194; // 21.94, written as major * 100 + minor
    }

    /// <summary>FIT date_time: whole seconds since 1989-12-31 00:00:00 UTC.</summary>
    public class DateTime
    {
        static readonly System.DateTime Epoch = new System.DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc);
        readonly uint timeStamp;

        public DateTime(uint timeStamp) { this.timeStamp = timeStamp; }

        // A Local time is converted to UTC; Utc and Unspecified are taken as UTC.
        public DateTime(System.DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            timeStamp = (uint)Math.Clamp(Math.Floor((utc - Epoch).TotalSeconds), 0, uint.MaxValue - 1);
        }

        public uint GetTimeStamp() => timeStamp;
    }

    public static class Crc
    {
        static readonly ushort[] Table = { 0x0000, 0xCC01, 0xD801, 0x1400, 0xF001, 0x3C00, 0x2800, 0xE401,
                                           0xA001, 0x6C00, 0x7800, 0xB401, 0x5000, 0x9C01, 0x8801, 0x4400 };

        public static ushort Get16(ushort crc, byte b)
        {
            ushort tmp = Table[crc & 0xF];
            crc = (ushort)(((crc >> 4) & 0x0FFF) ^ tmp ^ Table[b & 0xF]);
            tmp = Table[crc & 0xF];
            return (ushort)(((crc >> 4) & 0x0FFF) ^ tmp ^ Table[(b >> 4) & 0xF]);
        }

        public static ushort Compute(ushort crc, byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++) crc = Get16(crc, data[i]);
            return crc;
        }
    }

    /// <summary>
    /// Writes messages to a seekable stream as they come. Each message type gets a local type
    /// (0-15) and a definition before its first data message, again whenever its set of fields
    /// changes. Close patches the header (data size, header CRC) and appends the file CRC.
    /// </summary>
    public class Encode
    {
        const int HeaderSize = 14;
        readonly byte protocol;
        Stream stream;
        long start;
        readonly MemoryStream data = new MemoryStream(); // copy of the records, for the file CRC
        readonly ushort[] slotGlobal = new ushort[16];
        readonly string[] slotLayout = new string[16];
        int slotsUsed;

        public Encode(ProtocolVersion version)
        {
            protocol = version == ProtocolVersion.V10 ? (byte)0x10 : (byte)0x20;
        }

        public void Open(Stream fitStream)
        {
            if (fitStream == null || !fitStream.CanSeek || !fitStream.CanWrite)
                throw new ArgumentException("FIT encoding needs a writable, seekable stream");
            stream = fitStream;
            start = stream.Position;
            data.SetLength(0);
            Array.Clear(slotLayout);
            slotsUsed = 0;
            stream.Write(Header(0));
        }

        public void Write(Mesg mesg)
        {
            if (stream == null) throw new InvalidOperationException("Encode is not open");
            var layout = mesg.Layout();
            int slot = -1;
            for (int i = 0; i < 16; i++)
                if (slotLayout[i] != null && slotGlobal[i] == mesg.Num) slot = i;
            var bytes = new List<byte>();
            if (slot < 0 || slotLayout[slot] != layout)
            {
                if (slot < 0) slot = slotsUsed++ % 16; // beyond 16 types the oldest local type is reused
                slotGlobal[slot] = mesg.Num;
                slotLayout[slot] = layout;
                bytes.Add((byte)(0x40 | slot));
                bytes.Add(0);                       // reserved
                bytes.Add(0);                       // architecture: little endian
                bytes.Add((byte)mesg.Num);
                bytes.Add((byte)(mesg.Num >> 8));
                bytes.Add((byte)mesg.Fields.Count);
                foreach (var f in mesg.Fields)
                {
                    bytes.Add(f.Key);
                    bytes.Add(Mesg.SizeOf(f.Value.Type));
                    bytes.Add(f.Value.Type);
                }
            }
            bytes.Add((byte)slot);
            foreach (var f in mesg.Fields)
                for (int i = 0; i < Mesg.SizeOf(f.Value.Type); i++)
                    bytes.Add((byte)(f.Value.Raw >> (8 * i)));
            var arr = bytes.ToArray();
            stream.Write(arr);
            data.Write(arr);
        }

        /// <summary>Finishes the file; the stream is left open. A second Close does nothing.</summary>
        public void Close()
        {
            if (stream == null) return;
            var header = Header((uint)data.Length);
            long end = stream.Position;
            stream.Position = start;
            stream.Write(header);
            stream.Position = end;
            ushort crc = Crc.Compute(0, header, 0, header.Length);
            crc = Crc.Compute(crc, data.GetBuffer(), 0, (int)data.Length);
            stream.Write(new[] { (byte)crc, (byte)(crc >> 8) });
            stream.Flush();
            stream = null;
        }

        byte[] Header(uint dataSize)
        {
            var h = new byte[HeaderSize];
            h[0] = HeaderSize;
            h[1] = protocol;
            BinaryPrimitives.WriteUInt16LittleEndian(h.AsSpan(2), Fit.ProfileVersion);
            BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(4), dataSize);
            h[8] = (byte)'.'; h[9] = (byte)'F'; h[10] = (byte)'I'; h[11] = (byte)'T';
            ushort crc = Crc.Compute(0, h, 0, 12);
            h[12] = (byte)crc; h[13] = (byte)(crc >> 8);
            return h;
        }
    }
}
