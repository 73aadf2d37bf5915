namespace Torlalia.Export.Pdf.Plans;

/// <summary>Where a vertical run sits against the point it is anchored at.</summary>
internal enum VerticalRun
{
    /// <summary>The run starts at the anchor.</summary>
    StartsAt,

    /// <summary>The run ends at the anchor.</summary>
    EndsAt,

    /// <summary>The run is centred on the anchor.</summary>
    CentredOn,
}
