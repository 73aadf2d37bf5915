using System.Text.Json.Serialization;

namespace Torlalia.Serialization.Dtos;

/// <summary>The page's drawing grid.</summary>
/// <param name="Columns">Number of columns.</param>
/// <param name="Rows">Number of rows.</param>
/// <param name="LabelsOnAllEdges"><c>true</c> to show the grid labels on all edges.</param>
public sealed record GridRefDto(
    [property: JsonPropertyName("columns"), JsonPropertyOrder(1)] int Columns,
    [property: JsonPropertyName("rows"), JsonPropertyOrder(2)] int Rows,
    [property: JsonPropertyName("labelsOnAllEdges"), JsonPropertyOrder(3)] bool LabelsOnAllEdges);

/// <summary>A wire junction at the <paramref name="At"/> point.</summary>
public sealed record JunctionDto(
    string Id,
    [property: JsonPropertyName("at"), JsonPropertyOrder(2)] PointDto At) : PageElementDto(Id);
