/*
 * Throws ArgumentException when a string is null, empty or whitespace, and uses the caller's
 * argument expression as both the message and the parameter name.
 */
using System.Runtime.CompilerServices;

namespace SylaZa.Cloud.ActivationServer.Client;

public static class Ensure
{
    public static void NotNullOrWhitespace(string? value,
        [CallerArgumentExpression(nameof(value))] string? parameterName = null)
    {
        if (String.IsNullOrWhiteSpace(value))
            throw new ArgumentException(parameterName, parameterName);
    }
}
