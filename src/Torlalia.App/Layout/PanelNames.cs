namespace Torlalia.App.Layout;

/// <summary>
/// The words a panel is known by: its plain name, its title-bar caption, and its menu
/// button's name.
/// </summary>
public static class PanelNames
{
    /// <summary>The plain name: <c>Palette</c> or <c>Properties</c>.</summary>
    public static string Of(PanelId panel) => panel switch
    {
        PanelId.Palette => "Palette",
        _ => "Properties",
    };

    /// <summary>
    /// The title-bar caption: the plain name from <see cref="Of"/>, upper-cased.
    /// </summary>
    public static string Caption(PanelId panel) => Of(panel).ToUpperInvariant();

    /// <summary>The hamburger button's automation name.</summary>
    public static string MenuButtonName(PanelId panel) => $"{Of(panel)} panel menu";
}
