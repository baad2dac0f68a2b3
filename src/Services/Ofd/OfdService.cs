/*
 * Accepts TCP connections from registers on the fixed service port and relays each framed message
 * to FsDocumentProcessor, writing the processed reply back on the same connection. Every accepted
 * connection runs its own loop: read a session header, read a body of the length that header
 * gives, process it and reply. The loop runs until an exception ends it and the connection is
 * closed. GetAddressList reports the local IPv4 addresses at which the port can be reached.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Serilog;

namespace App.Services.Ofd;

public record AddressInfo(string Address, string Name, string Description);

public class OfdService
{
    private readonly FsDocumentProcessor _documentProcessor;
    private readonly ILogger log = Log.Logger.ForContext<OfdService>();

    public OfdService(FsDocumentProcessor documentProcessor)
    {
        _documentProcessor = documentProcessor;
    }

    public IReadOnlyList<AddressInfo> GetAddressList()
    {
        var addresses = NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up)
            .SelectMany(ni => ni.GetIPProperties().UnicastAddresses.Select(ua => new { Address = ua.Address, Name = ni.Name, Description = ni.Description }))
            .Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
            .OrderByDescending(x => IPAddress.IsLoopback(x.Address))
            .ThenBy(x => x.Address.ToString()); // Sort by IP Address

        return addresses
            .Select(x => new AddressInfo($"{x.Address}:{AppConstants.OfdServicePort}", x.Name, x.Description))
            .ToList();
    }

    public async Task Start(CancellationToken stopToken)
    {
        log.Debug("Запускаем ОФД сервис на порту {PortNumber}", AppConstants.OfdServicePort);

        var listener = new TcpListener(IPAddress.Any, AppConstants.OfdServicePort);
        listener.Server.ReceiveTimeout = 5 * 1000;
        listener.Server.SendTimeout = 5 * 1000;
        try
        {
            listener.Start();
            log.Debug("ОФД сервис успешно запущен");
            while (!stopToken.IsCancellationRequested)
            {
                // Cancelling the token makes the accept throw OperationCanceledException, which
                // ends the loop; other errors escape to the caller after the listener is stopped.
                var client = await listener.AcceptTcpClientAsync(stopToken);
                // Not awaited: each register keeps its own connection while others are accepted.
                _ = HandleIncomingConnection(client, stopToken);
            }
        }
        catch (OperationCanceledException)
        {
            log.Debug("ОФД сервис остановлен");
        }
        finally
        {
            listener.Stop();
        }
    }
    private async Task HandleIncomingConnection(TcpClient client, CancellationToken stopToken)
    {
        try
        {
            log.Debug("Received incoming connection");
            client.ReceiveTimeout = 5 * 1000;
            client.SendTimeout = 5 * 1000;
            client.NoDelay = true;
            var stream = client.GetStream();
            var connection = new TcpConnection(stream);
            // The loop has no exit of its own, so the connection ends only when one of its steps
            // throws.
            for(;;)
            { 
                var (msgSessionRaw, msgContainerRaw) = await UnpackIncomingMessage(connection, stopToken);           
                var responseData = await _documentProcessor.Process(msgSessionRaw, msgContainerRaw);
                await connection.Send(responseData, stopToken);
            }
        }
        catch (SocketException)
        {
            log.Debug("Client disconnected");
            return;
        }
        catch (Exception ex)
        {
            // Any other failure, including a failed server request, is logged and the connection
            // is dropped without a reply.
            log.Error(ex, "Message processing failed");
            return;
        }
        finally
        {
            client.Close();
        }
    }

    private static async Task<(byte[], byte[])> UnpackIncomingMessage(TcpConnection connection, CancellationToken stopToken)
    {
        // The raw header bytes, not the parsed header, are returned, so the server receives them
        // unchanged as Header.
        var sessionRaw = await connection.Read(SessionHeader.Size, stopToken);
        var session = SessionHeader.Unpack(sessionRaw);
        var data = await connection.Read(session.Length, stopToken);
        return (sessionRaw, data);
    }
}
