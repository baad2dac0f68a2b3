/*
 * Sends fiscal documents and license checks to the remote server through OfdClient, and uses each
 * signed reply to decide whether to update the shared LicenseHolder. Each call creates a new
 * request id and sends the hashed device id. A reply is trusted only if it echoes that id and its
 * fields, joined into one string, verify against the embedded public key. A reply that fails
 * either check clears the license, while a verified reply with a ValidTo value replaces it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using App.Services.Settings;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace App.Services.Ofd;

public class FsDocumentProcessor
{
    private readonly HalService _hal;
    private readonly OfdClient _client;
    private readonly LicenseHolder _license;
    private readonly ISettingsRepository _settingsRepository;

    /// <summary>
    /// DER-encoded public key that PublicKeyFactory parses again on every verification; the cast in
    /// ValidateSignature requires it to be a DSA key.
    /// </summary>
    private byte[] _key = Convert.FromHexString("308203463082023906072A8648CE3804013082022C0282010100AFD6B1DD94FFA0A4C57099C89F17566F99A94F5948B5C8BC3E8FA2C073D17B3DC3C0BD8477F097B8A2EDFE83B0CB94B49BBFB6F5636E8B84BE6091E6F12F799C831E7293A2256D5714CF6F9B91DBCDF9D43758F963B16E163D7EEC39BF5B9646B44B5E6910C2F7B52EA434D89BA97F03B9CD5DE043D67644FB235DFA50AF1F3C8B60A8F8602AB14D19D01D24C687CD76908E546A368C05C708CCF22A151AA0A10E1B72167FBCCC8E9F9BB1A1148A897C7167074AF24F423DF41E16FC6BF637FDA1C24BE4A0319A83889C0B266DCED98084840B2FC3C31C203C89A54453BE44C0DE4130D81571688197D7BC959E138ECE373CDF3067B364ACEDFBC7422EF4DF31022100C67BDEB5B532E32F0B032AED7088EA38122662B5260D3938FC2EC106458EDB370282010007D5A538AA5046F6DC13B905422B1CADD99E6B9B58371129CC306C2B0B4F7FF81234544E59C91B2D94F18D0574F1EAC51256A5A826A469E80B33A5A86A2A0FCB7D94BA1081D5AFCEE06AAEC78D3A90A2D1DF649C1B590B0E47088A28102FC33B26AA2BCD26EC788EABF30C833E8FBC84427E5983585C4DF408AA3B9EA30D7EEC87889122916369BEC60AF694C4B8BC0C1E362BBB6CD8E5671916915F405616224E398D01F9CD392202C51B601FCC92BDBBBFB3C9E0917220AFF93A9736E2661088D38CC243DE6853F736F08FB3EF4F21CF6AE6DE268A2BD9E435483F39420F26A8FAA533F3363D04CFC663C6F8255B875ADCE8FBF393C7A01C102F52CD22A76C03820105000282010035534CAEF9C90AB73B6CA3088D8F6C8C33C1D70B27C4AD16B4521867330C174E5FD099A58E04142116506C0C9815CB2B2EEB3FE248C3D65A9120BD58DE417DC1859795065954EA018BEC6822C96507E02B7B33C547C0B979CBC344A3493F91D3B41232FA7F5485CEFB26CC021F684B230AE89E71234639280B2C95159C14AB259615EF381E6C0F5F4D0393B58813EE202EF46ABA29FE642785B8B10FAA8B387268A207D64BE51F5E413F561E6E0060A7486D4651ACA0D20CD0F94330B5E924ADED8F5069713AE121A238276EC155DFD2F9A6E3D44FC67CE45C182A23A21AB10BA07425C52D1A4EFD41A6A9CAFB6E9A00658DD5075A8F00A6A83D1E395C4370FE");
    public FsDocumentProcessor(
        HalService hal,
        OfdClient client,
        LicenseHolder license,
        ISettingsRepository settingsRepository)
    {
        _hal = hal;
        _client = client;
        _license = license;
        _settingsRepository = settingsRepository;
    }

    public async Task CheckLicense()
    {
        var deviceId = _hal.GetDeviceId();
        var requestId = Guid.NewGuid();

        var response = await _client.CheckLicense(new CheckLicenseRq()
        {
            RequestId = requestId,
            DeviceId = deviceId
        });

        // The id check runs first, so a reply meant for another request clears the license without
        // reaching signature verification.
        if (response.RequestId != requestId)
        {
            _license.SetLicense(null);
            return;
        }
        if (!IsSignatureValid(response))
        {
            _license.SetLicense(null);
            return;
        }
        // A verified reply that lacks ValidTo or FsNumber leaves the current license as it was
        // instead of clearing it.
        if (response.ValidTo.HasValue && response.FsNumber != null)
        {
            _license.SetLicense(new LicenseInfo(response.FsNumber, response.ValidTo.Value));
        }
    }

    public async Task<byte[]> Process(byte[] msgSessionRaw, byte[] msgContainerRaw)
    {
        var ps = _settingsRepository.ReadSettings();
        var deviceId = _hal.GetDeviceId();
        var requestId = Guid.NewGuid();

        var response = await _client.Send(new OfdDocumentRq()
        {
            RequestId = requestId,
            DeviceId = deviceId,
            Header = msgSessionRaw,
            Container = msgContainerRaw,
            DontStore = ps.DontStore,
        });

        if (response.RequestId != requestId)
        {
            _license.SetLicense(null);
            // The server reply is returned to the register whether or not it verifies; only the
            // license state differs.
            return response.Response;
        }
        if (!IsSignatureValid(response))
        {
            _license.SetLicense(null);
            return response.Response;
        }
        // Unlike CheckLicense, this path requires only ValidTo before replacing the license.
        if (response.ValidTo.HasValue)
        {
            _license.SetLicense(new LicenseInfo(response.FsNumber, response.ValidTo.Value));
        }

        return response.Response;
    }
    private bool IsSignatureValid(OfdDocumentRsp rs)
    {
        var rqId = rs.RequestId.ToString("D");
        // Fields are joined with no separators: the id in lowercase hyphenated form, the reply
        // bytes as uppercase hex, then FsNumber, then ValidTo in decimal. For id X, reply {0x0A,
        // 0xFF}, FsNumber 123 and ValidTo 3600 the string is X0AFF1233600; a null FsNumber or
        // ValidTo adds nothing.
        var strToSign = $"{rqId}{Convert.ToHexString(rs.Response)}{rs.FsNumber}{rs.ValidTo.ToString()}";
        return ValidateSignature(strToSign, rs.Signature);
    }
    private bool IsSignatureValid(CheckLicenseRsp rs)
    {
        var rqId = rs.RequestId.ToString("D");
        // The license reply carries no document, so the hex part is empty and the string is the id
        // followed by FsNumber and ValidTo.
        var strToSign = $"{rqId}{Convert.ToHexString(Array.Empty<byte>())}{rs.FsNumber}{rs.ValidTo.ToString()}";
        return ValidateSignature(strToSign, rs.Signature);
    }

    private bool ValidateSignature(string strToSign, byte[] signature)
    {
        var hashData = Encoding.UTF8.GetBytes(strToSign);
        var parameters = (DsaPublicKeyParameters)PublicKeyFactory.CreateKey(_key);

        // SHA-256 digests the UTF-8 message, and PlainDsaEncoding expects the signature as
        // fixed-length r and s concatenated rather than DER; Init(false, ...) selects
        // verification.
        var signer = new DsaDigestSigner(new DsaSigner(), new Sha256Digest(), PlainDsaEncoding.Instance);
        signer.Init(false, parameters);
        signer.BlockUpdate(hashData, 0, hashData.Length);
        bool valid = signer.VerifySignature(signature);
        return valid;
    }
}
