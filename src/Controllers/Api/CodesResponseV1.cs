/*
 * Wraps CodesResponse, so v1 JSON nests codesResponse inside codesResponse.
 */
namespace App.Controllers.Api;

public class CodesResponseV1
{
    public required CodesResponse codesResponse { get; set; }
}
