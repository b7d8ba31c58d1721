// Stand-in for the hardware controller (and for the Simulator mode's local core): reads the
// project image that the program uploads (the ProjectConfiguration.BinSerialize layout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeviceSimulator
{
    /// <summary>A typed 4-byte value as the protocol carries it (type byte, raw bits).</summary>
    public sealed class RawValue
    {
        public byte Type;
        public uint Raw;
    }

    /// <summary>A link (connection) of the image with its runtime settings.</summary>
    public sealed class Link
    {
        public ushort ID;
        public ushort Source;
        public byte PrepFlags;
        public ushort QualityMask;
        public RawValue Forced;
    }

    /// <summary>
    /// The uploaded project: header fields, tags (in image order), links and parameters.
    /// </summary>
    public sealed class ProjectImage
    {
        public const uint Marker = 16733605u;

        public byte[] Image;
        public Guid UniqueId;
        public uint VersionId;
        public string Name;
        public List<ushort> Tags = new List<ushort>();
        public Dictionary<ushort, Link> Links = new Dictionary<ushort, Link>();
        public Dictionary<(ushort Tag, byte Num), RawValue> Parameters = new Dictionary<(ushort Tag, byte Num), RawValue>();

        /// <summary>
        /// Header: marker, header size, payload size, Guid, version, name, device version, device
        /// type; then sections 246 (macro templates, skipped), 240 tags, 242 links, 244 parameters.
        /// Returns null when the image does not follow the layout.
        /// </summary>
        public static ProjectImage Parse(byte[] image)
        {
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(image));
                if (r.ReadUInt32() != Marker)
                    return null;
                uint headerSize = r.ReadUInt32();
                uint projectSize = r.ReadUInt32();
                if (12L + headerSize + projectSize != image.Length)
                    return null;
                ProjectImage p = new ProjectImage { Image = image };
                p.UniqueId = new Guid(r.ReadBytes(16));
                p.VersionId = r.ReadUInt32();
                p.Name = ReadString(r);
                r.ReadUInt32();
                ReadString(r);
                if (r.BaseStream.Position != 12 + headerSize)
                    return null;
                byte marker = r.ReadByte();
                if (marker == 246)
                {
                    r.BaseStream.Position += r.ReadUInt16();
                    marker = r.ReadByte();
                }
                if (marker != 240)
                    return null;
                long end = r.ReadUInt16() + r.BaseStream.Position;
                while (r.BaseStream.Position < end)
                {
                    if (r.ReadByte() != 241)
                        return null;
                    ushort size = r.ReadUInt16();
                    byte[] body = r.ReadBytes(size);
                    p.Tags.Add(BitConverter.ToUInt16(body, 2));
                }
                if (r.ReadByte() != 242)
                    return null;
                end = r.ReadUInt16() + r.BaseStream.Position;
                while (r.BaseStream.Position < end)
                {
                    if (r.ReadByte() != 243 || r.ReadByte() != 11)
                        return null;
                    Link link = new Link { ID = r.ReadUInt16(), Source = r.ReadUInt16() };
                    r.ReadBytes(4);
                    link.PrepFlags = r.ReadByte();
                    link.QualityMask = r.ReadUInt16();
                    p.Links[link.ID] = link;
                }
                if (r.ReadByte() != 244)
                    return null;
                end = r.ReadUInt16() + r.BaseStream.Position;
                while (r.BaseStream.Position < end)
                {
                    if (r.ReadByte() != 245 || r.ReadByte() != 10)
                        return null;
                    r.ReadUInt16();
                    ushort tag = r.ReadUInt16();
                    byte num = r.ReadByte();
                    p.Parameters[(tag, num)] = new RawValue { Type = r.ReadByte(), Raw = r.ReadUInt32() };
                }
                return r.BaseStream.Position == image.Length ? p : null;
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>ushort length (UTF-8 bytes plus terminator, or 0), bytes, terminator.</summary>
        private static string ReadString(BinaryReader r)
        {
            ushort len = r.ReadUInt16();
            return len == 0 ? string.Empty : Encoding.UTF8.GetString(r.ReadBytes(len)).TrimEnd('\0');
        }
    }
}
