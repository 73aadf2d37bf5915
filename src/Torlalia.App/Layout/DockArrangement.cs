namespace Torlalia.App.Layout;

/// <summary>The panels that dock.</summary>
public enum PanelId
{
    /// <summary>The left palette.</summary>
    Palette,

    /// <summary>The right properties panel — the bound selection's editable fields.</summary>
    Properties,
}

/// <summary>Where a panel is docked.</summary>
public enum PanelSide
{
    /// <summary>
    /// Left and Right are docked edges; Floating shows the panel outside the dock, apart from
    /// Hidden.
    /// </summary>
    Left,
    Right,
    Floating,

    /// <summary>Not shown.</summary>
    Hidden,
}
