namespace Torlalia.Core.Documents;

/// <summary>Factory for the predefined wire-type sets.</summary>
public static class WireTypeSets
{
    /// <summary>Five-wire conductor set of a modern harmonised installation.</summary>
    public static IReadOnlyList<WireType> HarmonisedInstallation() =>
    [
        new WireType("l1", "Active L1", "#7B4A2D", "Brown", 2.5, 0.5, "solid", "", false),
        new WireType("l2", "Active L2", "#1B1B1B", "Black", 2.5, 0.5, "solid", "", false),
        new WireType("l3", "Active L3", "#8C8F94", "Grey", 2.5, 0.5, "solid", "", false),
        new WireType("n", "Neutral", "#7FB2D9", "Light blue", 2.5, 0.5, "solid", "", false),
        new WireType("pe", "Earth", "#3E8E41", "Green/yellow", 2.5, 0.5, "solid", "", false),
    ];

    /// <summary>Legacy A/B/C phase installation set.</summary>
    public static IReadOnlyList<WireType> LegacyInstallation() =>
    [
        new WireType("a", "Active A", "#C0392B", "Red", 2.5, 0.5, "solid", "", false),
        new WireType("b", "Active B", "#F5F2EA", "White", 2.5, 0.5, "solid", "", false),
        new WireType("c", "Active C", "#2E5E9E", "Blue", 2.5, 0.5, "solid", "", false),
        new WireType("n", "Neutral", "#1B1B1B", "Black", 2.5, 0.5, "solid", "", false),
        new WireType("pe", "Earth", "#3E8E41", "Green/yellow", 2.5, 0.5, "solid", "", false),
    ];

    /// <summary>Equipment control-drawing conductor set.</summary>
    public static IReadOnlyList<WireType> EquipmentControl() =>
    [
        new WireType("pwr", "Power circuit", "#1B1B1B", "Black", 1.5, 0.5, "solid", "", false),
        new WireType("cac", "Control AC", "#C0392B", "Red", 1.0, 0.35, "solid", "", false),
        new WireType("cdc", "Control DC", "#2E5E9E", "Dark blue", 1.0, 0.35, "solid", "", false),
        new WireType("c6v", "Control 6V", "#7FD4E0", "Light blue", 0.5, 0.35, "solid", "", false),
        new WireType("c230", "Control 230V", "#7B4A2D", "Brown", 1.0, 0.35, "solid", "", false),
        new WireType("ilk", "External interlock", "#D97B29", "Orange", 1.0, 0.35, "solid", "", true),
        new WireType("pe", "Earth", "#3E8E41", "Green/yellow", 2.5, 0.5, "solid", "", false),
    ];
}
