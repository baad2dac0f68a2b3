/*
 * Exposes the v1 HTTP API for checking marking codes and reading device info. All work is
 * delegated to the injected EpiotResponseBuilder, and its exceptions are turned into status codes.
 * Each action first turns binding and validation failures into a 400 ErrorResponse, then calls the
 * builder. TimeoutException becomes a bare 504, OnlineEmergencyModeException a 203,
 * PiotUnavailableException a 514, ApplicationException a 400 carrying its message, and
 * NoLicenseException a 403. A successful result is returned as 200 with the builder's object as
 * the body.
 */
using App.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace App.Controllers.Api;

[Route("api/v1")]
public class ApiV1Controller : ControllerBase
{
    private readonly EpiotResponseBuilder _responseBuilder;

    public ApiV1Controller(EpiotResponseBuilder responseBuilder)
    {
        _responseBuilder = responseBuilder;
    }

    [HttpPost("codes/check")]
    [ProducesResponseType(typeof(CodesResponseV1), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status203NonAuthoritative)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(ErrorResponse), 514)]
    public IActionResult Codes([FromBody] CodesRequestV1 rq)
    {
        // Rejects the request before the builder is called when binding or [Required] checks
        // failed, for example when the body has no client_info.
        if (!ModelState.IsValid)
            return ModelStateError();

        try
        {
            var response = _responseBuilder.CreateCodesResponseV1(rq);
            return Ok(response);
        }
        catch (TimeoutException)
        {
            // No body is written here, unlike the other failure branches.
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

    /// <summary>
    /// Emergency mode is reported with a 203 status, which is in the success range, so the body
    /// still carries an ErrorResponse.
    /// </summary>
    private IActionResult EmergencyMode()
    {
        var response = ErrorResponse.Emergency();
        return StatusCode(StatusCodes.Status203NonAuthoritative, response);
    }

    private IActionResult PiotUnavailable()
    {
        var response = ErrorResponse.PiotUnavailable();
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
    /// Flattens every error of every model-state entry into one string. With a null Exception the
    /// ?. yields null, which concatenates as empty, so "Field is required " trims to "Field is
    /// required".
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

    /// <summary>
    /// Answers both GET and POST on the same route with the v1 info shape.
    /// </summary>
    [HttpGet("info")]
    [HttpPost("info")]
    [ProducesResponseType(typeof(InfoResponseV1), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status403Forbidden)]
    public IActionResult Info()
    {
        if (!ModelState.IsValid)
            return ModelStateError();

        try
        {
            var response = _responseBuilder.CreateInfoResponseV1();
            return Ok(response);
        }
        catch (NoLicenseException)
        {
            return NoLicense();
        }
    }

    private IActionResult NoLicense() => StatusCode(StatusCodes.Status403Forbidden, ErrorResponse.NoLicense());
}
