/*
 * Serves the v2 HTTP API. Code checks read the same CodesRequestV1 body as v1 but are built
 * through CreateCodesResponseV2, and info uses CreateInfoResponseV2 and answers GET only. Each
 * action checks model state, makes one builder call, then maps builder exceptions to statuses.
 * TimeoutException maps to a bare 504, OnlineEmergencyModeException to 203,
 * PiotUnavailableException to 514, ApplicationException to 400 with its message, and
 * NoLicenseException to 403.
 */
using App.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace App.Controllers.Api;

[Route("api/v2")]
public class ApiV2Controller : ControllerBase
{
    private readonly EpiotResponseBuilder _responseBuilder;

    public ApiV2Controller(EpiotResponseBuilder responseBuilder)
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
        [FromBody] CodesRequestV1 rq)
    {
        // Binding and [Required] failures end here as a 400 that lists each error, so the builder
        // only sees a bound request.
        if (!ModelState.IsValid)
            return ModelStateError();

        try
        {
            var response = _responseBuilder.CreateCodesResponseV2(rq);
            return Ok(response);
        }
        catch (TimeoutException)
        {
            // Returns a status only, without an ErrorResponse body.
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
            // The exception text is passed to the client as the message, with an empty details
            // array.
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
        // 514 is not a standard HTTP status; it is set as a raw number and matches the code inside
        // the body.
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
    /// Yields one string per error, in dictionary order, joining the message and any exception
    /// message. When ErrorMessage is empty and the exception says "Unexpected token", the leading
    /// space is trimmed to give "Unexpected token".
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
