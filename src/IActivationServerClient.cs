using SylaZa.Cloud.ActivationServer.Client.Models;

namespace SylaZa.Cloud.ActivationServer.Client;

/// <summary>
/// Client for interacting with the Activation Server licencing API.
/// </summary>
public interface IActivationServerClient
{
    /// <summary>
    /// Retrieves a client licence for activation.
    /// </summary>
    /// <param name="jwtToken">JWT token for authorisation.</param>
    /// <param name="deviceId">The unique identifier of the device.</param>
    /// <param name="deviceName">The name of the device.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<ActivationServerResult<GetClientLicenceForActivationResponse>> GetClientLicenceForActivationAsync(
        string jwtToken,
        string deviceId,
        string deviceName,
        CancellationToken cancellationToken = default);
}
