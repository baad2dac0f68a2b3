/*
 * Document request in which Header and Container carry a register's raw session header and body
 * unchanged, and DontStore comes from settings.
 */
using System;

namespace App.Services.Ofd;

public class OfdDocumentRq
{
    public required Guid RequestId { get; set; }
    public required byte[] Header { get; set; }
    public required byte[] Container { get; set; }
    public required byte[] DeviceId { set; get; }
    public required bool DontStore { set; get; }
}
