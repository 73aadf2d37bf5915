namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// The orders two or more paste surfaces share, named at one declaration so a rule between surfaces
/// stands in one place.
/// </summary>
public static class PasteOrders
{
    /// <summary>
    /// The placement <b>targets</b> — they come first.
    /// </summary>
    public const int Targets = 0;

    /// <summary>
    /// Connectors, whose resting place follows their target, so they always come after it.
    /// </summary>
    public const int Connectors = 100;
}
