namespace Torlalia.Serialization;

/// <summary>
/// Thrown when a project or symbol file is malformed or cannot be read by this build.
/// </summary>
public sealed class ProjectFormatException : Exception
{
    /// <summary>Initializes the exception with a message.</summary>
    /// <param name="message">The description of the problem.</param>
    public ProjectFormatException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes the exception with a message and the exception that caused it.</summary>
    /// <param name="message">The description of the problem.</param>
    /// <param name="innerException">The underlying cause.</param>
    public ProjectFormatException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
