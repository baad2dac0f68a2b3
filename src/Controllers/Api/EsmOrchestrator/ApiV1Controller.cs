/*
 * Serves one versioned HTTP GET endpoint that returns instance information produced by the
 * injected response builder. Model-binding errors are checked first and flattened into the details
 * of a 400 ErrorResponse. An ApplicationException from the builder also becomes a 400 carrying its
 * message, while any other exception leaves the action unhandled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using App.Controllers.Api.Piot;
using App.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace App.Controllers.Api.EsmOrchestrator;


[Route("api/v1")]
public class ApiV1Controller : ControllerBase
{
    private readonly EpiotResponseBuilder _responseBuilder;
    public ApiV1Controller(EpiotResponseBuilder responseBuilder)
    {
        this._responseBuilder = responseBuilder;
        
    }


    [HttpGet("instances/info/{deviceId}")]
    [ProducesResponseType(typeof(InstanceInfoResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status203NonAuthoritative)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ErrorResponse), StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(typeof(ErrorResponse), 514)]
    public IActionResult GetInstanceInfo()
    {
        // This check runs before the builder is called, so a request that failed binding never
        // reaches it.
        if (!ModelState.IsValid)
        {
            return ModelStateError();
        }
        try
        {
            var result = this._responseBuilder.CreateInstanceInfoResponse();
            return Ok(result);
        }
        catch (ApplicationException ax)
        {
            return Error(ax.Message);
        }
    }

    /// <summary>
    /// Builds a 400 response whose body repeats the status code and has an empty, non-null details
    /// array.
    /// </summary>
    private IActionResult Error(string message)
    {
        var errorResponse = new ErrorResponse
        {
            code = StatusCodes.Status400BadRequest,
            message = message,
            details = Array.Empty<string>()
        };

        return BadRequest(errorResponse);
    }

    /// <summary>
    /// The fixed Russian message means "error in request data"; the specific problems go into
    /// details.
    /// </summary>
    private IActionResult ModelStateError()
    {
        var errorResponse = new ErrorResponse
        {
            code = StatusCodes.Status400BadRequest,
            message = "Ошибка в данных запроса",
            details = GetErrors(ModelState).ToArray()

        };

        return BadRequest(errorResponse);
    }

    /// <summary>
    /// Yields one string per error across all model-state entries. The message and the exception
    /// message are joined with a space and then trimmed, so a missing part leaves no stray space.
    /// For example, an empty ErrorMessage with exception text "Bad format" gives "Bad format", and
    /// a null Exception gives just the ErrorMessage.
    /// </summary>
    static IEnumerable<string> GetErrors(ModelStateDictionary source)
    {
        return
            from item in source
            from error in item.Value.Errors
            select (error.ErrorMessage + " " + error.Exception?.Message).Trim();
    }

}
