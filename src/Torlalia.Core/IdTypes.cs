/*
 * Identifier types each wrap one string, and record struct equality compares them by that string.
 * Every type except SymbolDefId gets fresh values from New(), which passes a short type prefix to
 * IdFactory.Next; SymbolDefId values come only from its constructor. ToString returns the raw
 * string.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torlalia.Core;

/// <summary>Strongly-typed identifiers. All are strings internally; UUID v7 by default.</summary>
[ExcludeFromCodeCoverage]
public readonly record struct ElementId(string Value)
{
    public static ElementId New() => new(IdFactory.Next("el"));
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct PageId(string Value)
{
    public static PageId New() => new(IdFactory.Next("pg"));
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct DeviceId(string Value)
{
    public static DeviceId New() => new(IdFactory.Next("dev"));
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct SymbolDefId(string Value)
{
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct StripId(string Value)
{
    public static StripId New() => new(IdFactory.Next("strip"));
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct TerminalId(string Value)
{
    public static TerminalId New() => new(IdFactory.Next("term"));
    public override string ToString() => Value;
}

[ExcludeFromCodeCoverage]
public readonly record struct PlugId(string Value)
{
    public static PlugId New() => new(IdFactory.Next("plug"));
    public override string ToString() => Value;
}

internal static class IdFactory
{
    /// <summary>
    /// The "N" format writes the version 7 GUID as 32 lowercase hex digits with no hyphens, so a
    /// page id is "pg_" followed by those digits. The GUID starts with a millisecond timestamp, so
    /// same-prefix ids made in different milliseconds sort by creation time under ordinal
    /// comparison.
    /// </summary>
    internal static string Next(string prefix) => $"{prefix}_{Guid.CreateVersion7():N}";
}
