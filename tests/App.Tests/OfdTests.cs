/*
 * Tests the path from a cash register to the OFD vendor. A TCP client sends a session header and
 * container to the program's OFD port, and the test's OfdHandler plays the vendor and checks what
 * was forwarded and what comes back. Separate tests call FsDocumentProcessor directly and check
 * that a mismatched request id or an invalid signature clears the licence. Another unpacks a
 * session header. Dispose puts back the refusing handler and clears the licence, because both live
 * in the shared host.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using App.Services.Ofd;
using Microsoft.Extensions.DependencyInjection;

namespace App.Tests;

[Collection("app")]
public class OfdTests(AppFactory factory) : IDisposable
{
    private readonly LicenseHolder _license = factory.Services.GetRequiredService<LicenseHolder>();

    public void Dispose()
    {
        factory.OfdHandler = AppFactory.Refuse;
        _license.SetLicense(null);
    }

    /// <summary>
    /// A cash register's message: the 30-byte session header, whose Length gives the container's size.
    /// </summary>
    private static (byte[] Header, byte[] Container) Message(int containerLength)
    {
        // Bytes 0, 1, 2 and so on, wrapping at 256, so the forwarded container can be compared
        // byte for byte.
        var container = Enumerable.Range(0, containerLength).Select(i => (byte)i).ToArray();
        var header = new byte[SessionHeader.Size];
        // The magic goes at offset 0, the FS number in ASCII at 8, and the container length as a
        // ushort at 24. BitConverter uses machine byte order; on little-endian hardware 300 is
        // stored as 0x2C 0x01.
        BitConverter.GetBytes(0x2A08412Au).CopyTo(header, 0);
        Encoding.ASCII.GetBytes("9999078900012345").CopyTo(header, 8);
        BitConverter.GetBytes((ushort)containerLength).CopyTo(header, 24);
        return (header, container);
    }

    /// <summary>
    /// The vendor's answer for the request it gets: the request id echoed, or another one, and an
    /// invalid signature.
    /// </summary>
    private static HttpResponseMessage Answer(JsonElement rq, bool echoRequestId, byte[] response) =>
        new(HttpStatusCode.OK)
        {
            Content = JsonContent.Create(new OfdDocumentRsp
            {
                RequestId = echoRequestId ? rq.GetProperty("requestId").GetGuid() : Guid.NewGuid(),
                Response = response,
                ValidTo = 3600,
                FsNumber = "9999078900012345",
                Signature = new byte[64]
            })
        };

    private static async Task<JsonElement> ReadRequest(HttpRequestMessage rq) =>
        JsonDocument.Parse(await rq.Content!.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task RelayForwardsTheMessageAndSendsTheAnswerBack()
    {
        var (header, container) = Message(300);
        OfdDocumentRq? forwarded = null;
        // Captures the forwarded request and answers with its request id and the bytes 7, 8, 9.
        factory.OfdHandler = async rq =>
        {
            var json = await ReadRequest(rq);
            forwarded = json.Deserialize<OfdDocumentRq>(JsonSerializerOptions.Web);
            return Answer(json, true, [7, 8, 9]);
        };

        // Another register keeps its connection open and sends nothing; this one is still served.
        using var idle = new TcpClient();
        // The host may not be listening yet, so the test retries every 100 ms. After 50 failures
        // the SocketException escapes and fails the test.
        for (var i = 0; !idle.Connected; i++)
        {
            // This idle connection stays open and sends nothing, so the relay must serve the next
            // client alongside it.
            try { await idle.ConnectAsync(IPAddress.Loopback, App.AppConstants.OfdServicePort); }
            catch (SocketException) when (i < 50) { await Task.Delay(100); }
        }
        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, App.AppConstants.OfdServicePort);
        var stream = client.GetStream();
        await stream.WriteAsync(header.Concat(container).ToArray());

        var answer = new byte[3];
        // The 10-second token makes a hang fail the test instead of blocking it.
        await stream.ReadExactlyAsync(answer, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        // Only the vendor's Response bytes come back to the register.
        Assert.Equal([7, 8, 9], answer);
        Assert.Equal(header, forwarded!.Header);
        Assert.Equal(container, forwarded.Container);
        // The device id is forwarded as 32 bytes.
        Assert.Equal(32, forwarded.DeviceId.Length);

        // A refusal ends the connection.
        factory.OfdHandler = AppFactory.Refuse;
        await stream.WriteAsync(header.Concat(container).ToArray());
        // A read of zero bytes means the relay closed the connection after the 403.
        Assert.Equal(0, await stream.ReadAsync(new byte[1]));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DocumentAnswerWithAnotherRequestIdOrABadSignatureClearsTheLicence(bool echoRequestId)
    {
        var (header, container) = Message(10);
        factory.OfdHandler = async rq => Answer(await ReadRequest(rq), echoRequestId, [1]);
        _license.SetLicense(new LicenseInfo("9999078900012345", 3600));

        // Calls the processor directly, without TCP.
        var response = await factory.Services.GetRequiredService<FsDocumentProcessor>().Process(header, container);

        // The vendor's bytes are still returned, even though the licence is cleared.
        Assert.Equal([1], response);
        Assert.False(_license.HasLicense());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task LicenceAnswerWithAnotherRequestIdOrABadSignatureClearsTheLicence(bool echoRequestId)
    {
        factory.OfdHandler = async rq =>
        {
            var json = await ReadRequest(rq);
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = JsonContent.Create(new CheckLicenseRsp
                {
                    RequestId = echoRequestId ? json.GetProperty("requestId").GetGuid() : Guid.NewGuid(),
                    ValidTo = 3600,
                    FsNumber = "9999078900012345",
                    Signature = new byte[64]
                })
            };
        };
        _license.SetLicense(new LicenseInfo("9999078900012345", 3600));

        // The licence check goes through the same handler, with a CheckLicenseRsp in place of a
        // document answer.
        await factory.Services.GetRequiredService<FsDocumentProcessor>().CheckLicense();

        Assert.False(_license.HasLicense());
    }

    [Fact]
    public void SessionHeaderUnpackReadsTheContainerLength()
    {
        // 0x1234 is 4660, which fits in the ushort field, so it must read back unchanged.
        var (header, _) = Message(0x1234);

        var session = SessionHeader.Unpack(header);

        Assert.Equal(0x1234, session.Length);
        Assert.Equal("9999078900012345", session.FsNumber);
        Assert.Equal(0x2A08412Au, session.Magic);
    }
}
