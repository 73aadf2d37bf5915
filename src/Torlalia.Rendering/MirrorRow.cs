namespace Torlalia.Rendering;

/// <summary>One rendered row of a slot's mirrored partner references.</summary>
public sealed record MirrorRow(string SlotLabel, string Reference);
