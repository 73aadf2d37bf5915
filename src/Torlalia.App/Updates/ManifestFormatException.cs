namespace Torlalia.App.Updates;

/// <summary>A <c>latest.json</c> that is missing a field, or carries one of the wrong type or range.</summary>
public sealed class ManifestFormatException(string message) : Exception(message);
