namespace Torlalia.Serialization;

/// <summary>The CrossWyers <c>.elecproj</c> container format constants.</summary>
public static class TorlaliaFormat
{
    /// <summary>This build's file format version (manifest.json
    /// <c>formatVersion</c>).</summary>
    public const int FormatVersion = 13;

    /// <summary>The lowest reader version that can open this build's output
    /// (manifest.json <c>minReaderVersion</c>).</summary>
    public const int MinReaderVersion = 13;

    /// <summary>The reader-side version window: this build opens any container
    /// whose <c>minReaderVersion</c> is at or below this value.</summary>
    public const int SupportedReaderVersion = 13;

    /// <summary>The project file extension, including the dot.</summary>
    public const string Extension = ".elecproj";

    /// <summary>The standard-name string every built-in symbol carries.</summary>
    public const string DefaultSymbolStandard = "IEC 60617";
}
