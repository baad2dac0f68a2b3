/*
 * ASP.NET Core middleware that times each request and logs it with Serilog under a TraceId
 * property. For paths starting with /api, it reads the request body into a rewound memory stream
 * that later handlers can still read. It also buffers the response and copies it to the real
 * stream afterwards, and logs both in one multi-line entry. Other paths log only verb, path,
 * status and time. Exceptions are logged at error level and rethrown.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Http.Extensions;
using Serilog;
using Serilog.Context;

namespace App.Middleware;

public class RequestLoggerMiddleware
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForContext<RequestLoggerMiddleware>();

    private readonly RequestDelegate _next;
    private readonly string _logTemplate;


    public RequestLoggerMiddleware(RequestDelegate next)
    {
        _next = next;

        // The eight placeholders are filled by position by the Log calls below, in this order:
        // verb, path, headers, request text, status, status phrase, elapsed ms, response body.
        _logTemplate = new StringBuilder()
            .AppendLine("--> {Verb} {Request}")
            .AppendLine("--> {Headers}")
            .AppendLine()
            .AppendLine("--> {Body}")
            .AppendLine()
            .AppendLine("<-- {Response}, {ResponsePhrase}, {RequestTime} ms")
            .AppendLine("<-- {ResponseBody}")
            .ToString();
    }

    public async Task Invoke(HttpContext context)
    {
        var sw = Stopwatch.StartNew();

        string? body = null;
        Exception? exception = null;

        var logRequestBody = context.Request.Path.StartsWithSegments("/api");
        if (logRequestBody)
        {
            body = await ReadBody(context);
            var result = new StringBuilder();
            // The logged request text is a rebuilt HTTP message. It has a start line, one line per
            // header with several values joined by ";", a blank line, then the body.
            result.AppendLine($"{context.Request.Method} {context.Request.Path} {context.Request.Protocol}");
            foreach (var (key, value) in context.Request.Headers)
            {
                result.AppendLine($"{key}: {string.Join(";", value.ToArray())}");
            }

            result.AppendLine();
            result.Append(body);
            body = result.ToString();
        }

        var originalBodyStream = context.Response.Body;

        string? response = null;

        // TraceId prefers the current Activity id and falls back to the request's TraceIdentifier.
        // It is pushed for the rest of this call.
        var traceId = Activity.Current?.Id ?? context.TraceIdentifier;
        using var traceProperty = LogContext.PushProperty("TraceId", traceId, false);
        try
        {
            if (logRequestBody)
            {
                // The buffer ignores Dispose, so a writer that disposes the response stream during
                // _next cannot make it unreadable before it is logged and copied.
                var responseBody = new UndisposableMemoryStream();
                context.Response.Body = responseBody;

                await _next(context);

                response = await FormatResponse(responseBody);
                // The client receives the buffered bytes only here. An empty response skips the
                // copy, and an exception in _next leaves the buffer uncopied.
                if (responseBody.Length > 0)
                {
                    responseBody.Seek(0, SeekOrigin.Begin);
                    await responseBody.CopyToAsync(originalBodyStream);
                }
            }
            else
            {
                await _next(context);
            }
        }
        catch (Exception ex)
        {
            exception = ex;
            throw;
        }
        finally
        {
            sw.Stop();
            // Restored for anything upstream, such as an error handler writing its own answer.
            context.Response.Body = originalBodyStream;

            if (logRequestBody)
            {
                var requestHeaders = context.Request.Headers.ToDictionary(x => x.Key, x => x.Value.ToString());
                if (exception != null)
                {
                    // When _next throws, the status is logged as 500 whatever was set on the
                    // response.
                    Log.Error(exception, _logTemplate,
                        context.Request.Method,
                        context.Request.Path,
                        requestHeaders,
                        body,
                        StatusCodes.Status500InternalServerError,
                        nameof(HttpStatusCode.InternalServerError),
                        sw.ElapsedMilliseconds,
                        response);
                }
                else
                {
                    Log.Debug(_logTemplate,
                        context.Request.Method,
                        context.Request.Path,
                        requestHeaders,
                        body,
                        context.Response.StatusCode,
                        ((HttpStatusCode)context.Response.StatusCode).ToString(),
                        sw.ElapsedMilliseconds,
                        response);
                }
            }
            else if (exception != null)
            {
                Log.Error(exception, "{verb} {request} {response} {request_time} ms",
                    context.Request.Method,
                    context.Request.Path,
                    context.Response.StatusCode,
                    sw.ElapsedMilliseconds);
            }
            else
            {
                Log.Debug("{verb} {request} {response} {request_time} ms",
                    context.Request.Method,
                    context.Request.Path,
                    context.Response.StatusCode,
                    sw.ElapsedMilliseconds);
            }
        }
    }

    private static async Task<string> ReadBody(HttpContext context)
    {
        var ms = new MemoryStream();

        await context.Request.Body.CopyToAsync(ms);
        ms.Seek(0, SeekOrigin.Begin);
        var result = await new StreamReader(ms).ReadToEndAsync();

        ms.Seek(0, SeekOrigin.Begin);
        // The request stream is swapped for the rewound copy so controllers read the same bytes
        // again; the whole body is held in memory.
        context.Request.Body = ms;

        return result;
    }

    private async Task<string> FormatResponse(MemoryStream responseBody)
    {
        responseBody.Seek(0, SeekOrigin.Begin);
        // leaveOpen true stops the reader's disposal from closing the buffer, which is still
        // copied to the client afterwards.
        return await new StreamReader(responseBody, Encoding.UTF8, false, 1024, true).ReadToEndAsync();
    }

    internal class UndisposableMemoryStream : MemoryStream
    {
        protected override void Dispose(bool disposing)
        {
        }
    }
}
