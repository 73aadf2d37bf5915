using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Connectivity;

/// <summary>
/// A symbol-instance pin endpoint: the instance element and the pin id inside
/// its symbol definition.
/// </summary>
public readonly record struct PinRef(ElementId InstanceId, string PinId)
{
    /// <summary>Converts the reference into its document-model form.</summary>
    public ConnectionRef ToConnectionRef() => ConnectionRef.ToPin(InstanceId, PinId);

    /// <inheritdoc />
    public override string ToString() => $"{InstanceId}:{PinId}";
}
