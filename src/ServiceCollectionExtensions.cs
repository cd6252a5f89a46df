using Microsoft.Extensions.DependencyInjection;

namespace SylaZa.Cloud.ActivationServer.Client;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Activation Server client with dependency injection.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configureClient">Optional action to configure the HttpClient.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddActivationServerClient(
        this IServiceCollection services,
        Action<HttpClient>? configureClient = null)
    {
        // Registers a typed client, so each resolved IActivationServerClient gets a
        // factory-managed HttpClient.
        var httpClientBuilder = services.AddHttpClient<IActivationServerClient, ActivationServerClient>();

        // Without a configuration action no BaseAddress is set, and the relative request path
        // cannot be resolved.
        if (configureClient != null)
        {
            httpClientBuilder.ConfigureHttpClient(configureClient);
        }

        return services;
    }

    /// <summary>
    /// Registers the Activation Server client with a specific base address.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="baseAddress">The base address of the Activation Server.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddActivationServerClient(
        this IServiceCollection services,
        string baseAddress)
    {
        // Blank strings throw here; a non-absolute string makes the Uri constructor throw when the
        // client is first configured, not at registration.
        Ensure.NotNullOrWhitespace(baseAddress);

        return services.AddActivationServerClient(client =>
        {
            client.BaseAddress = new Uri(baseAddress);
        });
    }

    /// <summary>
    /// Registers the Activation Server client with a specific base address.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="baseAddress">The base address of the Activation Server.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddActivationServerClient(
        this IServiceCollection services,
        Uri baseAddress)
    {
        return services.AddActivationServerClient(client =>
        {
            client.BaseAddress = baseAddress;
        });
    }
}
