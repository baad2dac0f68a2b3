/*
 * Request body posted to the license endpoint, pairing a fresh request id with the hashed device
 * id.
 */
using System;

namespace App.Services.Ofd;

public class CheckLicenseRq
{
    public required Guid RequestId { get; set; }
    public required byte[] DeviceId { set; get; }
}
