using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The editable state of a symbol under construction, frozen at every edit: every mutation
/// returns a new draft, so there is nothing half-applied to undo.
///
/// Replacing — never mutating a primitive or a pin — is what lets the undo stack hold whole
/// drafts and restore them exactly.
/// </summary>
public sealed record SymbolDraft(
    IReadOnlyList<GraphicPrimitive> Graphics,
    IReadOnlyList<Pin> Pins,
    IReadOnlyList<AttributeSlot> Slots)
{
    /// <summary>
    /// Holds shared empty arrays; this is harmless because every edit builds a new array instead of
    /// writing into the existing one.
    /// </summary>
    public static readonly SymbolDraft Empty = new(
        Array.Empty<GraphicPrimitive>(), Array.Empty<Pin>(), Array.Empty<AttributeSlot>());

    public static SymbolDraft Of(SymbolDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // The lists are copied into fresh arrays, so later edits to the draft never reach the
        // definition it was opened from.
        return new SymbolDraft(
            definition.Graphics.ToArray(),
            definition.Pins.ToArray(),
            definition.AttributeSlots.ToArray());
    }

    public bool IsEmpty => Graphics.Count == 0 && Pins.Count == 0 && Slots.Count == 0;

    /// <summary>
    /// A new array is built on every add, even though only one list changes, so drafts already on
    /// the undo stack keep their own lists.
    /// </summary>
    public SymbolDraft AddGraphic(GraphicPrimitive primitive) => this with
    {
        Graphics = Graphics.Concat(new[] { primitive }).ToArray()
    };

    /// <summary>
    /// An index outside the list matches no element, so the draft comes back with the same contents
    /// and nothing is thrown.
    /// </summary>
    public SymbolDraft ReplaceGraphic(int index, GraphicPrimitive primitive) => this with
    {
        Graphics = Graphics.Select((existing, i) => i == index ? primitive : existing).ToArray()
    };

    /// <summary>
    /// Likewise, removing at an out-of-range index leaves the graphics unchanged rather than
    /// failing.
    /// </summary>
    public SymbolDraft RemoveGraphic(int index) => this with
    {
        Graphics = Graphics.Where((_, i) => i != index).ToArray()
    };

    public SymbolDraft AddPin(Pin pin) => this with { Pins = Pins.Concat(new[] { pin }).ToArray() };

    public SymbolDraft ReplacePin(int index, Pin pin) => this with
    {
        Pins = Pins.Select((existing, i) => i == index ? pin : existing).ToArray()
    };

    public SymbolDraft RemovePin(int index) => this with
    {
        Pins = Pins.Where((_, i) => i != index).ToArray()
    };

    public SymbolDraft AddSlot(AttributeSlot slot) => this with { Slots = Slots.Concat(new[] { slot }).ToArray() };

    public SymbolDraft ReplaceSlot(int index, AttributeSlot slot) => this with
    {
        Slots = Slots.Select((existing, i) => i == index ? slot : existing).ToArray()
    };

    public SymbolDraft RemoveSlot(int index) => this with
    {
        Slots = Slots.Where((_, i) => i != index).ToArray()
    };

    /// <summary>
    /// Keys are compared ordinally, so "tag" and "Tag" count as different slots.
    /// </summary>
    public bool HasSlot(string key) => Slots.Any(slot => string.Equals(slot.Key, key, StringComparison.Ordinal));

    public bool HasArtworkText => Graphics.Any(primitive => primitive is TextPrimitive);

    /// <summary>
    /// The first free numeric id, counting from 1, so repeated Add clicks do not all
    /// land on the same id.
    /// </summary>
    public string NextPinId()
    {
        // The loop always ends: the candidate ids 1 to Pins.Count + 1 are all distinct, so at
        // least one of them is free. With pins "1", "2" and "4", the third try returns "3".
        for (int number = 1;; number++)
        {
            string id = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Ordinal comparison, so "01" or " 1" never count as taken and a pin with such an id
            // does not block "1".
            if (!Pins.Any(pin => string.Equals(pin.Id, id, StringComparison.Ordinal)))
            {
                return id;
            }
        }
    }
}

/// <summary>
/// The part of symbol drafting that has no window behind it — the defaults a new symbol
/// starts from, and the vocabulary of anchor keys — so the rules can be exercised without a
/// Dispatcher or a screen.
/// </summary>
public static class SymbolDrafting
{
    /// <summary>The base grid every new symbol is snapped to.</summary>
    public const double BaseGridMm = 2.5;

    /// <summary>The graphics grid offered for fine detail.</summary>
    public const double GraphicsGridMm = 1.25;

    /// <summary>The line weight a symbol body is drawn with.</summary>
    public const double LineWeightMm = 0.35;

    /// <summary>The text height a Tag anchor is drawn at.</summary>
    public const double TagHeightMm = 3.5;

    /// <summary>The text height every other anchor is drawn at.</summary>
    public const double SecondaryHeightMm = 2.5;

    public const double ArtworkTextHeightMm = 3.5;

    /// <summary>
    /// Shown as a warning when the drawing contains a TextPrimitive; see HasArtworkText.
    /// </summary>
    public const string ArtworkTextAdvisory = "Artwork text does not rotate or mirror with the symbol — it is only translated, so a letter that sits right at 0° can end up beside or across the body at 90°. §17.5 keeps artwork text to rotation-symmetric bodies centred on the origin (a motor circle, a lamp); on any other body, say it geometrically or put it in an attribute slot.";

    /// <summary>The gap between a pin's end and its label.</summary>
    public const double PinLabelGapMm = 1d;

    public const double PinLabelHeightMm = 2.5;

    /// <summary>
    /// Label nudges snap to this step, one tenth of the base grid: with a 2.5 mm grid that is 0.25
    /// mm.
    /// </summary>
    public const double LabelNudgeSnapMm = 0.25;

    /// <summary>
    /// The preferred weight/height ladders offered for stroke-width and text-height fields.
    /// </summary>
    public static readonly IReadOnlyList<double> PreferredWeightsMm = new[] { 0.25, LineWeightMm, 0.5, 0.7 };
    public static readonly IReadOnlyList<double> PreferredHeightsMm = new[] { 2.5, 3.5, 5.0, 7.0, 10.0 };

    /// <summary>The text anchor keys a symbol may declare.</summary>
    public const string TagKey = "Tag";
    /// <summary>
    /// The Tag comes first; HeightForKey gives it TagHeightMm and gives every other key, including
    /// keys outside this list, SecondaryHeightMm.
    /// </summary>
    public static readonly IReadOnlyList<string> AnchorKeys = new[] { TagKey, "XRef", "Description" };

    /// <summary>
    /// The drawn height a declared text anchor asks for: the Tag gets its own height, every
    /// other anchor the secondary one.
    /// </summary>
    public static double HeightForKey(string key) =>
        string.Equals(key, TagKey, StringComparison.Ordinal) ? TagHeightMm : SecondaryHeightMm;

    /// <summary>The id root authored symbols get.</summary>
    public const string UserIdRoot = "user";

    /// <summary>The standard a fresh draft records.</summary>
    public const string DefaultStandard = "IEC 60617";
}
