/*
 * Requests a device's activation licence with one authenticated GET and turns the reply into an
 * ActivationServerResult instead of throwing. A 2xx reply with a body becomes a success. Any other
 * status becomes a failure carrying the server's ProblemDetails, or one built from the status line
 * when the body cannot be read. Invalid arguments, cancellation and HttpRequestException reach the
 * caller as exceptions, while other exceptions become 500 failures.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using SylaZa.Cloud.ActivationServer.Client.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace SylaZa.Cloud.ActivationServer.Client;

public class ActivationServerClient : IActivationServerClient
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<ActivationServerClient> _logger;
    /// <summary>
    /// Used for both the licence read and the ProblemDetails read; camelCase with case-insensitive
    /// matching lets JSON keys such as "licenceKey" or "LicenceKey" bind to the same property.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions;

    public ActivationServerClient(
        HttpClient httpClient,
        ILogger<ActivationServerClient> logger)
    {
        _httpClient = httpClient;
        _logger = logger;
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };
    }

    /// <inheritdoc />
    public async Task<ActivationServerResult<GetClientLicenceForActivationResponse>> GetClientLicenceForActivationAsync(
        string jwtToken,
        string deviceId,
        string deviceName,
        CancellationToken cancellationToken = default)
    {
        // These checks run before the try block, so an ArgumentException reaches the caller rather
        // than becoming a failure result.
        Ensure.NotNullOrWhitespace(jwtToken);
        Ensure.NotNullOrWhitespace(deviceId);
        Ensure.NotNullOrWhitespace(deviceName);

        _logger.LogDebug("Requesting client licence for device {DeviceId}", deviceId);

        // The path is relative, so it resolves against the HttpClient's BaseAddress; without one,
        // SendAsync throws InvalidOperationException, which the general catch turns into a 500
        // failure.
        using var request = new HttpRequestMessage(HttpMethod.Get, "api/pelvezo-licencing/v1/activation");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwtToken);
        // Header values are percent-escaped so that values with spaces or non-ASCII characters can
        // be sent; for example "Lab PC" is sent as "Lab%20PC".
        request.Headers.Add("Device-Id", Uri.EscapeDataString(deviceId));
        request.Headers.Add("Device-Name", Uri.EscapeDataString(deviceName));

        try
        {
            var response = await _httpClient.SendAsync(request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<GetClientLicenceForActivationResponse>(
                    _jsonOptions,
                    cancellationToken);

                // A success status with a JSON "null" body deserialises to null; this is reported
                // as a 500 failure, so IsSuccess is false whenever Response is null.
                if (result == null)
                {
                    _logger.LogError(
                        "Response body was null for successful status code {StatusCode}",
                        response.StatusCode);

                    var invalidResponseProblem = new ProblemDetails
                    {
                        Status = (int)System.Net.HttpStatusCode.InternalServerError,
                        Title = "Invalid Response",
                        Detail = "Response was null which was not expected",
                        Type = "/errors/invalid-response"
                    };

                    return ActivationServerResult<GetClientLicenceForActivationResponse>.Failure(
                        System.Net.HttpStatusCode.InternalServerError,
                        invalidResponseProblem);
                }

                _logger.LogInformation(
                    "Successfully activated device {DeviceId}",
                    deviceId);

                return ActivationServerResult<GetClientLicenceForActivationResponse>.Success(
                    response.StatusCode,
                    result);
            }

            _logger.LogWarning(
                "Failed to activate device {DeviceId}. Status: {StatusCode}",
                deviceId,
                response.StatusCode);

            // For a failed response the body is parsed as ProblemDetails where possible; if that
            // gives null, details built from the status line are used instead.
            var problemDetails = await TryReadProblemDetailsAsync(response, cancellationToken);

            return ActivationServerResult<GetClientLicenceForActivationResponse>.Failure(
                response.StatusCode,
                problemDetails ?? CreateDefaultProblemDetails(response));
        }
        catch (OperationCanceledException)
        {
            // Cancellation, including an HttpClient timeout that surfaces as
            // TaskCanceledException, propagates instead of becoming a failure result.
            throw;
        }
        catch (HttpRequestException)
        {
            // Pass high network level errors
            //  for proper handling
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception, such as a JsonException from a malformed success body, is
            // reported as a 500 failure with the exception message in Detail.
            _logger.LogError(
                ex,
                "Exception occurred while activating device {DeviceId}",
                deviceId);

            var exceptionProblem = new ProblemDetails
            {
                Status = (int)System.Net.HttpStatusCode.InternalServerError,
                Title = "Exception Occurred",
                Detail = $"An exception occurred while processing the request: {ex.Message}",
                Type = "/errors/exception"
            };

            return ActivationServerResult<GetClientLicenceForActivationResponse>.Failure(
                System.Net.HttpStatusCode.InternalServerError,
                exceptionProblem);
        }
    }

    /// <summary>
    /// Returns null instead of throwing when the body is empty, not JSON, a JSON null or otherwise
    /// unreadable, so the caller can fall back to the default details.
    /// </summary>
    private async Task<ProblemDetails?> TryReadProblemDetailsAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        try
        {
            return await response.Content.ReadFromJsonAsync<ProblemDetails>(_jsonOptions, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to deserialise problem details from response");
            return null;
        }
    }

    /// <summary>
    /// Builds details from the status line alone; for example, a 404 with reason "Not Found" gives
    /// Title "Not Found" and Detail "The request failed with status code 404".
    /// </summary>
    private static ProblemDetails CreateDefaultProblemDetails(HttpResponseMessage response)
    {
        return new ProblemDetails
        {
            Status = (int)response.StatusCode,
            Title = response.ReasonPhrase ?? "Unknown Error",
            Detail = $"The request failed with status code {(int)response.StatusCode}",
            Type = "/errors/unknown"
        };
    }
}
