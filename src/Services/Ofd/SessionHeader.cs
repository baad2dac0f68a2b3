/*
 * Fixed-size session header parsed from a byte array. Unpack reads, in order, a 32-bit magic, two
 * 16-bit versions, a 16-byte ASCII FsNumber, then 16-bit length, flags and CRC. That adds up to
 * the 30 bytes that Size records.
 */
using System.Text;

namespace App.Services.Ofd;

public class SessionHeader
{
    // Magic, SVersion, PVersion, FsNumber, Length, Flags, Crc
    public static readonly int Size = 4 + 2 + 2 + 16 + 2 + 2 + 2;

    public SessionHeader(
        uint magic,
        ushort sVersion,
        ushort pVersion,
        string fsNumber,
        ushort length,
        ushort flags,
        ushort crc)
    {
        Magic = magic;
        SVersion = sVersion;
        PVersion = pVersion;
        FsNumber = fsNumber;
        Length = length;
        Flags = flags;
        Crc = crc;
    }

    public uint Magic { get; }

    public ushort SVersion { get; }

    public ushort PVersion { get; }

    public string FsNumber { get; }

    public ushort Length { get; }

    public ushort Flags { get; }

    public ushort Crc { get; }

    /// <summary>
    /// The read order here must match Size. Each number uses ByteReader's byte order, and FsNumber
    /// keeps any padding characters within its 16 bytes.
    /// </summary>
    public static SessionHeader Unpack(byte[] data)
    {
        var reader = new ByteReader(data);
        var magic = reader.ReadUInt32();
        var sVersion = reader.ReadUInt16();
        var pVersion = reader.ReadUInt16();
        var fsNumber = Encoding.ASCII.GetString(reader.ReadBytes(16));
        var length = reader.ReadUInt16();
        var flags = reader.ReadUInt16();
        var crc = reader.ReadUInt16();

        return new SessionHeader(magic, sVersion, pVersion, fsNumber, length, flags, crc);
    }
}
