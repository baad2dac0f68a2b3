/*
 * Error page model; the request id is shown only when it is non-empty.
 */
namespace App.Controllers;

public class ErrorViewModel
{
    public string? RequestId { get; set; }

    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
