/*
 * Checks for a base address and exactly three arguments, builds a service provider from the client
 * registration, makes one activation call and prints its status. It then prints the licence fields
 * on success or the problem fields on refusal. Exit code 1 means bad usage; any call that
 * completes exits 0, whether or not a licence came back.
 */
using Microsoft.Extensions.DependencyInjection;
using SylaZa.Cloud.ActivationServer.Client;

// Asks the Activation Server at ACTIVATION_SERVER_URL for a licence for one device and prints the result.
var baseAddress = Environment.GetEnvironmentVariable("ACTIVATION_SERVER_URL");
if (string.IsNullOrWhiteSpace(baseAddress) || args.Length != 3)
{
    Console.Error.WriteLine("Usage: ACTIVATION_SERVER_URL=<base address> Activate <jwt-token> <device-id> <device-name>");
    return 1;
}

using var provider = new ServiceCollection()
    .AddActivationServerClient(baseAddress)
    .BuildServiceProvider();

var client = provider.GetRequiredService<IActivationServerClient>();
var result = await client.GetClientLicenceForActivationAsync(args[0], args[1], args[2]);

Console.WriteLine($"Status: {(int)result.StatusCode} {result.StatusCode}");
Console.WriteLine($"IsSuccess: {result.IsSuccess}");

// If the result carries neither a licence nor problem details, only the two status lines are
// printed.
if (result.Response is { } licence)
{
    Console.WriteLine($"Licence: {licence.Id}");
    Console.WriteLine($"Product: {licence.ProductName} ({licence.ProductId})");
    Console.WriteLine($"Device: {licence.DeviceName} ({licence.DeviceId})");
    Console.WriteLine($"Expiry: {licence.Expiry:u}");
}
else if (result.ProblemDetails is { } problem)
{
    Console.WriteLine($"Problem: {problem.Status} {problem.Title}");
    Console.WriteLine($"Detail: {problem.Detail}");
}

return 0;
