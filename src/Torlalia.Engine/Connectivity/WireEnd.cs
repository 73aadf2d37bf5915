namespace Torlalia.Engine.Connectivity;

/// <summary>One of the two ends of a wire.</summary>
public enum WireEnd
{
    /// <summary>The wire's first vertex.</summary>
    Start,

    /// <summary>The wire's last vertex.</summary>
    End
}
