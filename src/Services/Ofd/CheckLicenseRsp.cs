/*
 * License reply whose RequestId, FsNumber, ValidTo and Signature are checked together by
 * FsDocumentProcessor before the license is accepted.
 */
using System;
using App.Services.Ofd;

namespace App.Services.Ofd;


public class CheckLicenseRsp
{
    public required Guid RequestId { get; set; }
    public required long? ValidTo { get; set; }
    public required string FsNumber { get; set; }
    public required byte[] Signature { get; set; }
}
