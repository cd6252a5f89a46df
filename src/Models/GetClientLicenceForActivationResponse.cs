/*
 * Holds the licence record read from a successful activation reply. With System.Text.Json, a
 * required property missing from the JSON causes a JsonException, which the client reports as a
 * 500 failure. An absent Created or Expiry stays at DateTimeOffset.MinValue.
 */
namespace SylaZa.Cloud.ActivationServer.Client.Models;

public class GetClientLicenceForActivationResponse
{
    public required string Id { get; init; }
    public required string Company { get; init; }
    public DateTimeOffset Created { get; init; }
    public DateTimeOffset Expiry { get; init; }
    public required string DeviceName { get; init; }
    public required string DeviceId { get; init; }
    public required string TenantId { get; init; }
    public required string ProductName { get; init; }
    public required string ProductId { get; init; }
    public required string LicenseType { get; init; }
    public required string LicenceVersion { get; init; }
    public required string LicenceKey { get; init; }
}
