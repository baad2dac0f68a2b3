/*
 * Serves the v3 HTTP API and defines its request body, in which each code is an object holding the
 * code string and an optional pg number rather than a bare string. Code checks go through
 * CreateCodesResponseV3, while info reuses CreateInfoResponseV2, so v2 and v3 info results come
 * from the same builder method. Each action validates the bound model, makes one builder call and
 * maps builder exceptions to HTTP results as the other versions do. Timeouts give a 504 without a
 * body, emergency mode gives 203, an unavailable upstream gives 514, ApplicationException gives
 * 400 and a missing license gives 403.
 */
using System.ComponentModel.DataAnnotations;
using App.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace App.Controllers.Api;

[Route("api/v3")]
public class ApiV3Controller : ControllerBase
{
    private readonly EpiotResponseBuilder _responseBuilder;

    public ApiV3Controller(EpiotResponseBuilder responseBuilder)
    {
        _responseBuilder = responseBuilder;
    }

    [HttpPost("codes/check")]
    [ProducesResponseType(typeof(CodesResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status203NonAuthoritative)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(ErrorResponse), 514)]
    public IActionResult Codes(
        [FromBody] CodesRequestV3 rq)
    {
        // A missing codes list, a missing client_info or a missing cis in any element makes this
        // check fail through the [Required] and required members, giving a 400 before the builder
        // runs.
        if (!ModelState.IsValid)
            return ModelStateError();

        try
        {
            var response = _responseBuilder.CreateCodesResponseV3(rq);
            return Ok(response);
        }
        catch (TimeoutException)
        {
            return StatusCode(StatusCodes.Status504GatewayTimeout);
        }
        catch (OnlineEmergencyModeException)
        {
            return EmergencyMode();
        }
        catch (PiotUnavailableException)
        {
            return PiotUnavailable();
        }
        catch (ApplicationException e)
        {
            return Error(e.Message);
        }
        catch (NoLicenseException)
        {
            return NoLicense();
        }
    }

    private IActionResult EmergencyMode()
    {
        var response = ErrorResponse.Emergency();
        return StatusCode(StatusCodes.Status203NonAuthoritative, response);
    }

    private IActionResult PiotUnavailable()
    {
        var response = ErrorResponse.PiotUnavailable();
        // The number 514 is used both as the HTTP status and as the code field in the body.
        return StatusCode(514, response);
    }

    private IActionResult Error(string message)
    {
        var response = new ErrorResponse
        {
            code = StatusCodes.Status400BadRequest,
            message = message,
            details = Array.Empty<string>()
        };

        return BadRequest(response);
    }

    private IActionResult ModelStateError()
    {
        var response = new ErrorResponse
        {
            code = StatusCodes.Status400BadRequest,
            message = "Ошибка в данных запроса",
            details = GetErrors(ModelState).ToArray()
        };

        return BadRequest(response);
    }

    /// <summary>
    /// Joins each error's message and exception message, then trims, so an error that has only one
    /// of them carries no stray space.
    /// </summary>
    private static IEnumerable<string> GetErrors(ModelStateDictionary source)
    {
        foreach (var entry in source)
        {
            foreach (var error in entry.Value.Errors)
            {
                yield return (error.ErrorMessage + " " + error.Exception?.Message).Trim();
            }
        }
    }

    [HttpGet("info")]
    [ProducesResponseType(typeof(InfoResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status500InternalServerError)]
    public IActionResult Info()
    {
        if (!ModelState.IsValid)
            return ModelStateError();

        try
        {
            var response = _responseBuilder.CreateInfoResponseV2();
            return Ok(response);
        }
        catch (NoLicenseException)
        {
            return NoLicense();
        }
    }

    private IActionResult NoLicense() => StatusCode(StatusCodes.Status403Forbidden, ErrorResponse.NoLicense());
}

#pragma warning disable CA1707

/// <summary>
/// Request body of the v3 check: a list of code objects plus the same ClientInfo used by the other
/// versions.
/// </summary>
public class CodesRequestV3
{
    [Required] public required IReadOnlyList<CodesRequestV3Code> codes { get; set; }
    [Required] public required ClientInfo client_info { get; set; }
}

public class CodesRequestV3Code
{
    [Required] public required string cis { get; set; }
    /// <summary>
    /// Optional; stays null when the client omits it.
    /// </summary>
    public int? pg { get; set; }
}
