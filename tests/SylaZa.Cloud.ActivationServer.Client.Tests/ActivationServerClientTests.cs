/*
 * Each test registers the client as a caller would, then configures the same named HttpClient
 * again so that an in-process AnsweringHandler sends no network traffic. That handler records
 * every request and returns a canned response. The tests check what goes out on the wire and how
 * each kind of response maps onto the result. They also check that invalid arguments stop before
 * any send and that transport exceptions pass through.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace SylaZa.Cloud.ActivationServer.Client.Tests;

/// <summary>
/// Drives the client as a caller joins it: registered with AddActivationServerClient and resolved
/// from the service provider, with only the network replaced by a handler that answers in-process.
/// </summary>
public class ActivationServerClientTests
{
    private const string BaseAddress = "http://localhost:5080/";

    /// <summary>
    /// The property names are camel case; the expiry has a +00:00 offset, so it equals the
    /// UTC-midnight DateTimeOffset asserted in the first test.
    /// </summary>
    private const string LicenceJson = """
        {"id":"lic-1","company":"Contoso","created":"2026-01-01T00:00:00+00:00","expiry":"2027-01-01T00:00:00+00:00",
         "deviceName":"My PC","deviceId":"device-1","tenantId":"tenant-1","productName":"Pelvezo","productId":"prod-1",
         "licenseType":"Subscription","licenceVersion":"1","licenceKey":"key-1"}
        """;

    private static (IActivationServerClient Client, AnsweringHandler Handler) Register(Func<HttpResponseMessage> answer)
    {
        var handler = new AnsweringHandler(answer);
        var services = new ServiceCollection().AddActivationServerClient(BaseAddress);
        // Configuring the named client again swaps its primary handler for the recording one; the
        // base address from the registration still applies, as the URI assertion shows.
        services.AddHttpClient(nameof(IActivationServerClient)).ConfigurePrimaryHttpMessageHandler(() => handler);
        return (services.BuildServiceProvider().GetRequiredService<IActivationServerClient>(), handler);
    }

    /// <summary>
    /// A null json gives an empty body rather than no Content; the media type can be changed to
    /// problem+json.
    /// </summary>
    private static Func<HttpResponseMessage> Answer(HttpStatusCode status, string? json, string mediaType = "application/json") =>
        () => new HttpResponseMessage(status)
        {
            Content = json == null ? new ByteArrayContent([]) : new StringContent(json, Encoding.UTF8, mediaType)
        };

    [Fact]
    public async Task RequestsLicenceWithBearerTokenAndEscapedDeviceHeaders()
    {
        var (client, handler) = Register(Answer(HttpStatusCode.OK, LicenceJson));

        var result = await client.GetClientLicenceForActivationAsync("token-1", "device 1", "My PC");

        var request = Assert.Single(handler.Requests);
        Assert.Equal(HttpMethod.Get, request.Method);
        Assert.Equal(new Uri($"{BaseAddress}api/pelvezo-licencing/v1/activation"), request.RequestUri);
        Assert.Equal("Bearer token-1", request.Headers.Authorization?.ToString());
        // Device headers are percent-escaped, so "device 1" goes out as "device%201" and "My PC"
        // as "My%20PC".
        Assert.Equal("device%201", Assert.Single(request.Headers.GetValues("Device-Id")));
        Assert.Equal("My%20PC", Assert.Single(request.Headers.GetValues("Device-Name")));

        Assert.True(result.IsSuccess);
        Assert.Null(result.ProblemDetails);
        Assert.Equal("lic-1", result.Response?.Id);
        Assert.Equal("Subscription", result.Response?.LicenseType);
        Assert.Equal("key-1", result.Response?.LicenceKey);
        Assert.Equal(new DateTimeOffset(2027, 1, 1, 0, 0, 0, TimeSpan.Zero), result.Response?.Expiry);
    }

    [Fact]
    public async Task FailedAndUnreadableResponsesBecomeProblemDetails()
    {
        var (refused, _) = Register(Answer(HttpStatusCode.Forbidden,
            """{"status":403,"title":"Refused","detail":"No seats left","type":"/errors/no-seats"}""",
            "application/problem+json"));
        var problem = (await refused.GetClientLicenceForActivationAsync("t", "d", "n")).ProblemDetails;
        Assert.Equal((403, "Refused", "No seats left", "/errors/no-seats"),
            (problem?.Status, problem?.Title, problem?.Detail, problem?.Type));

        // A 404 with an empty body has no problem JSON to read, so the result falls back to status
        // 404, the reason phrase as title and the /errors/unknown type.
        var (empty, _) = Register(Answer(HttpStatusCode.NotFound, null));
        var fallback = await empty.GetClientLicenceForActivationAsync("t", "d", "n");
        Assert.False(fallback.IsSuccess);
        Assert.Null(fallback.Response);
        Assert.Equal((404, "Not Found", "/errors/unknown"),
            (fallback.ProblemDetails?.Status, fallback.ProblemDetails?.Title, fallback.ProblemDetails?.Type));

        // A literal null body gives no licence even with status 200, so the result becomes a 500
        // titled Invalid Response.
        var (nullBody, _) = Register(Answer(HttpStatusCode.OK, "null"));
        var invalid = await nullBody.GetClientLicenceForActivationAsync("t", "d", "n");
        Assert.Equal(HttpStatusCode.InternalServerError, invalid.StatusCode);
        Assert.False(invalid.IsSuccess);
        Assert.Null(invalid.Response);
        Assert.Equal("Invalid Response", invalid.ProblemDetails?.Title);

        // A body holding only an id is not accepted as a licence; the failure comes back as a 500
        // titled Exception Occurred instead of being thrown.
        var (partial, _) = Register(Answer(HttpStatusCode.OK, """{"id":"lic-1"}"""));
        var exception = await partial.GetClientLicenceForActivationAsync("t", "d", "n");
        Assert.Equal(HttpStatusCode.InternalServerError, exception.StatusCode);
        Assert.False(exception.IsSuccess);
        Assert.Equal("Exception Occurred", exception.ProblemDetails?.Title);
    }

    [Theory]
    [InlineData("", "device-1", "My PC", "jwtToken")]
    [InlineData("token-1", " ", "My PC", "deviceId")]
    [InlineData("token-1", "device-1", "", "deviceName")]
    public async Task BlankArgumentThrowsAndSendsNothing(string jwtToken, string deviceId, string deviceName, string parameter)
    {
        var (client, handler) = Register(Answer(HttpStatusCode.OK, LicenceJson));

        // The blank argument, even whitespace only, throws before any request is sent, so the
        // handler records nothing.
        var thrown = await Assert.ThrowsAsync<ArgumentException>(
            () => client.GetClientLicenceForActivationAsync(jwtToken, deviceId, deviceName));

        Assert.Equal(parameter, thrown.ParamName);
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public async Task NetworkFailureReachesCaller()
    {
        // A transport failure is not turned into a problem result; the exception propagates out of
        // the call.
        var (client, _) = Register(() => throw new HttpRequestException("Connection refused"));

        await Assert.ThrowsAsync<HttpRequestException>(
            () => client.GetClientLicenceForActivationAsync("token-1", "device-1", "My PC"));
    }

    [Fact]
    public void BlankBaseAddressThrowsAtRegistration()
    {
        // The base address is validated at registration, before any client is resolved.
        var thrown = Assert.Throws<ArgumentException>(() => new ServiceCollection().AddActivationServerClient(" "));

        Assert.Equal("baseAddress", thrown.ParamName);
    }

    private sealed class AnsweringHandler(Func<HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            return Task.FromResult(answer());
        }
    }
}
