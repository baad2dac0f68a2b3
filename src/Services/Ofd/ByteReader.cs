/*
 * Wraps a byte array in a MemoryStream and reads it in sequence, with little-endian integers read
 * through a BinaryReader and the big-endian 16-, 24- and 48-bit values read straight from the
 * stream. Both readers share one stream position, so calls of either kind consume bytes in the
 * order they are made.
 */
using System;
using System.IO;

namespace App.Services.Ofd;

public class ByteReader : IDisposable
{
    readonly MemoryStream _ms;
    readonly BinaryReader _br;

    public ByteReader(byte[] data)
    {
        _ms = new MemoryStream(data);
        _br = new BinaryReader(_ms);
    }

    public byte[] ToArray() => _ms.ToArray();

    public void Dispose()
    {
        _ms.Dispose();
        _br.Dispose();
    }

    public byte[] ReadBytes(int count) => _br.ReadBytes(count);

    
    public int ReadBytes(byte[] buffer) => _br.Read(buffer, 0, buffer.Length);
    public int ReadBytes(byte[] buffer, int offset, int count) => _br.Read(buffer, offset, count);

    public byte ReadByte() => _br.ReadByte();

    public short ReadInt16() => _br.ReadInt16();

    public int ReadInt32() => _br.ReadInt32();

    public long ReadInt64() => _br.ReadInt64();

    public ushort ReadUInt16() => _br.ReadUInt16();

    public uint ReadUInt32() => _br.ReadUInt32();

    public ulong ReadUInt64() => _br.ReadUInt64();    

    public byte[] ReadToEnd() => _br.ReadBytes((int)(_ms.Length - _ms.Position));

    /// <summary>
    /// Returns at most bytesCount bytes. With 3 bytes left and bytesCount 10 it returns those 3,
    /// and with none left it returns an empty array.
    /// </summary>
    public byte[] ReadAtLeast(int bytesCount)
    {        
        var remainderBytesCount = (int)(_ms.Length - _ms.Position); 
        if (remainderBytesCount == 0) return Array.Empty<byte>();
        
        return _br.ReadBytes( Math.Min(remainderBytesCount, bytesCount) );
    }

    public bool IsEOF => _ms.Length == _ms.Position;

    /// <summary>
    /// Counts only the unread bytes, not the total size of the data.
    /// </summary>
    public long Length => _ms.Length - _ms.Position;
    public long Position => _ms.Position;

    #region big endian extention
    public ushort ReadUInt16BE()
        => (ushort)((_ms.ReadByte() << 8) | _ms.ReadByte());

    public ulong ReadUInt48BE()
        => (ulong)(
            (ReadUlongByte() << 40) | 
            (ReadUlongByte() << 32) |
            (ReadUlongByte() << 24) |
            (ReadUlongByte() << 16) |
            (ReadUlongByte() << 8) |
            ReadUlongByte()
            );

    /// <summary>
    /// At the end of the stream ReadByte returns -1, and this checked cast then throws
    /// OverflowException.
    /// </summary>
    ulong ReadUlongByte() => checked((ulong)_ms.ReadByte());

    /// <summary>
    /// Operands are evaluated left to right, so the first byte read becomes the high byte: 01 02 03
    /// gives 0x010203.
    /// </summary>
    public uint ReadUInt24BE()
        => (uint)(ReadUInt32Byte() << 16) | 
           (uint)(ReadUInt32Byte() << 8) |
           ReadUInt32Byte();

    uint ReadUInt32Byte() => checked((uint)_ms.ReadByte());
    #endregion

}
