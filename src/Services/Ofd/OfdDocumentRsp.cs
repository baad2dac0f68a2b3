/*
 * Document reply in which Response is sent back to the register, and RequestId, Response, FsNumber
 * and ValidTo are covered by Signature.
 */
using System;

namespace App.Services.Ofd;

public class OfdDocumentRsp
{
    public required Guid RequestId { get; set; }
    public required byte[] Response { get; set; }
    public required long? ValidTo { get; set; }
    public required string FsNumber { get; set; }
    public required byte[] Signature { get; set; }
}
