/*
 * Wraps a stream with exact-length reads, flushed writes and a close-based abort.
 */
using System.Net.Sockets;

namespace App.Services.Ofd;

public class TcpConnection
{
    private readonly Stream _stream;

    public TcpConnection(Stream stream)
    {
        _stream = stream;
    }

    /// <summary>
    /// The loop runs until exactly count bytes arrive, because one ReadAsync may return fewer. If
    /// the stream ends first, it raises SocketException with NoData.
    /// </summary>
    public async ValueTask<byte[]> Read(int count, CancellationToken stopToken)
    {
        var buffer = new byte[count];
        var readBytes = 0;

        while (readBytes != count)
        {
            var read = await _stream.ReadAsync(buffer.AsMemory(readBytes, buffer.Length - readBytes), stopToken);
            if (read <= 0)
                throw new SocketException((int)SocketError.NoData);
            readBytes += read;
        }

        return buffer;
    }

    public async Task Send(byte[] response, CancellationToken stopToken)
    {
        await _stream.WriteAsync(response, stopToken);

        await _stream.FlushAsync(stopToken);
    }

    public void Abort()
    {
        _stream.Close();
    }
}
