/*
 * Pairs an HTTP status with either a deserialised response or ProblemDetails. Success sets only
 * Response, Failure sets only ProblemDetails, and IsSuccess is computed from the status alone.
 */
using System.Net;

namespace SylaZa.Cloud.ActivationServer.Client.Models;

public class ActivationServerResult<T>
{
    /// <summary>
    /// IsSuccess depends only on this value, whichever factory built the result: 204 gives true,
    /// while 300 or 500 gives false.
    /// </summary>
    public HttpStatusCode StatusCode { get; init; }

    public T? Response { get; init; }

    public Microsoft.AspNetCore.Mvc.ProblemDetails? ProblemDetails { get; init; }

    /// <summary>
    /// Indicates whether the request was successful.
    /// </summary>
    public bool IsSuccess => (int)StatusCode is >= 200 and < 300;

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static ActivationServerResult<T> Success(HttpStatusCode statusCode, T response)
    {
        return new ActivationServerResult<T>
        {
            StatusCode = statusCode,
            Response = response,
            ProblemDetails = null
        };
    }

    /// <summary>
    /// Creates a failure result.
    /// </summary>
    public static ActivationServerResult<T> Failure(
        HttpStatusCode statusCode,
        Microsoft.AspNetCore.Mvc.ProblemDetails problemDetails)
    {
        // Response is left at default(T), which is null for a reference type.
        return new ActivationServerResult<T>
        {
            StatusCode = statusCode,
            Response = default,
            ProblemDetails = problemDetails
        };
    }
}
