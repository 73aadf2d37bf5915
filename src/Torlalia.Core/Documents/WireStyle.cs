namespace Torlalia.Core.Documents;

/// <summary>The style of a wire: its wire type plus optional per-instance overrides.</summary>
public sealed record WireStyle(
    string WireTypeId,
    double? CsaMm2Override = null,
    string? ColourHexOverride = null,
    double? WeightMmOverride = null,
    string? LineStyleOverride = null);
