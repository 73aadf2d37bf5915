namespace Torlalia.App.Layout;

/// <summary>
/// The whole arrangement of the application's panels: which side each panel is on, and how wide
/// the docked sides are.
/// </summary>
/// <remarks>
/// <para>
/// This is a value: to save it you ask for its state at the moment of saving.
/// </para>
/// <para>
/// The default is what ships before anyone has touched anything, and it keeps the two panels
/// exactly where they were when they sat in side-by-side columns: the palette down the left and
/// the properties down the right.
/// </para>
/// <para>
/// The layout validates nothing about the window. <see cref="SetFloatBounds"/> takes the screen
/// as an argument and returns bounds that are on it, because this class stays free of
/// <c>System.Windows</c> and the whole policy is verifiable without a desktop.
/// </para>
/// </remarks>
public sealed class PanelLayout
{
    /// <summary>Where a docked side starts when nothing is known about it.</summary>
    public const double DefaultLeftWidth = 230d;

    /// <summary>Where a docked side starts when nothing is known about it.</summary>
    public const double DefaultRightWidth = 260d;

    /// <summary>A side cannot be dragged narrower than this, because below it its menu overlaps its panel.</summary>
    public const double MinDockWidth = 140d;

    /// <summary>A side cannot be dragged wider than this, so there is always room for the drawing.</summary>
    public const double MaxDockWidth = 720d;

    /// <summary>
    /// The shortest a panel may be once it shares a stacked dock with another panel. The two split
    /// whatever the dock is long; below this height a panel is one row tall, and two of them would
    /// be the chrome the stacking exists to remove.
    /// </summary>
    public const double MinStackedPanelHeight = 60d;

    /// <summary>
    /// How the height of a stacked dock is shared: 0.5 is the even split the layout starts from.
    /// </summary>
    public const double DefaultStackRatio = 0.5;

    /// <summary>The narrowest a stack's share can be, so neither panel is ever dragged off its one-row height.</summary>
    public const double MinStackRatio = 0.15;

    /// <summary>The widest a stack's share can be, for the same reason.</summary>
    public const double MaxStackRatio = 0.85;

    /// <summary>A floating window's smallest size: a shade big enough to work in.</summary>
    public const double MinFloatWidth = 200d;

    /// <summary>A floating window's smallest size: a shade big enough to work in.</summary>
    public const double MinFloatHeight = 160d;

    /// <summary>How much of a floating window must stay on a screen, when its bounds are clamped onto it.</summary>
    public const double MinimumVisibleOnScreen = 64d;

    /// <summary>A floating window before there is anything to remember: just right of the drawing's top corner.</summary>
    public static readonly PanelBounds DefaultFloatBounds = new(x: 120, y: 120, width: 300, height: 560);

    /// <summary>The application's two panels, in their fixed order.</summary>
    public static IReadOnlyList<PanelId> Panels { get; } = [PanelId.Palette, PanelId.Properties];

    private double _leftWidth;
    private double _rightWidth;
    private double _leftStackRatio;
    private double _rightStackRatio;
    private readonly Dictionary<PanelId, PanelPlacement> _placements = new();

    /// <summary>
    /// The order shown stacked pairs are built, per side, from which panel sits where, top to
    /// bottom.
    /// </summary>
    private readonly List<PanelId> _leftOrder = [];
    private readonly List<PanelId> _rightOrder = [];

    private PanelLayout()
    {
        ResetToDefaults();
    }

    /// <summary>The layout the application ships with.</summary>
    public static PanelLayout CreateDefault() => new();

    /// <summary>Where a panel is, and whether it is open at all.</summary>
    public PanelPlacement Placement(PanelId panel) =>
        _placements.TryGetValue(panel, out PanelPlacement placement)
            ? placement
            : PanelPlacement.On(DefaultSideOf(panel));

    /// <summary>Which side a panel is currently shown on.</summary>
    public PanelSide SideOf(PanelId panel) => Placement(panel).Side;

    /// <summary>
    /// Moves a panel to another side, and reports whether that changed anything.
    /// </summary>
    public bool SetSide(PanelId panel, PanelSide side)
    {
        PanelPlacement current = Placement(panel);

        if (current.Side == side)
        {
            return false;
        }

        _placements[panel] = current.MovedTo(side);
        return true;
    }

    /// <summary>Records a floating window's position and size, clamped so it stays usable on the given screen.</summary>
    /// <remarks>
    /// Returns <see langword="false"/> when the bounds are nonsense (not finite, or non-positive
    /// size), so a half-finished resize cannot overwrite a good position.
    /// </remarks>
    public bool SetFloatBounds(PanelId panel, PanelBounds bounds, PanelBounds screen)
    {
        if (!bounds.IsWellFormed)
        {
            return false;
        }

        // The screen clamp runs before comparing, so bounds that clamp to what is already stored
        // report no change and are not saved again.
        PanelBounds clamped = bounds.ClampInto(screen, MinFloatWidth, MinFloatHeight, MinimumVisibleOnScreen);
        PanelPlacement current = Placement(panel);

        if (current.FloatBounds == clamped)
        {
            return false;
        }

        // Floating stores the bounds on the placement; the side the panel is on is left to that
        // placement type.
        _placements[panel] = current.Floating(clamped);
        return true;
    }

    /// <summary>Where a floating panel's window belongs when it is opened or brought back.</summary>
    public PanelBounds FloatBoundsOf(PanelId panel) =>
        Placement(panel).FloatBounds ?? DefaultFloatBounds;

    /// <summary>How wide a docked side is, in device-independent pixels.</summary>
    /// <remarks>
    /// Asking after <see cref="PanelSide.Floating"/> or <see cref="PanelSide.Hidden"/> throws: a
    /// side that is not docked has no width, and pretending it has one would make a drag on it
    /// silently do nothing.
    /// </remarks>
    public double WidthOf(PanelSide side) => side switch
    {
        PanelSide.Left => _leftWidth,
        PanelSide.Right => _rightWidth,
        _ => throw NotDocked(side)
    };

    /// <summary>Sets a docked side's width, clamped into the usable range, and reports whether that changed it.</summary>
    public bool SetWidth(PanelSide side, double width)
    {
        // NaN or infinity is rejected without touching the width, rather than being clamped to a
        // limit.
        if (double.IsFinite(width) is false)
        {
            return false;
        }

        // Clamping before comparing means dragging past a limit reports no change once the width
        // is already at that limit, e.g. 900 stored as 720 twice reports false the second time.
        double clamped = Math.Clamp(width, MinDockWidth, MaxDockWidth);

        switch (side)
        {
            case PanelSide.Left:
                if (_leftWidth != clamped)
                {
                    _leftWidth = clamped;
                    return true;
                }

                break;

            case PanelSide.Right:
                if (_rightWidth != clamped)
                {
                    _rightWidth = clamped;
                    return true;
                }

                break;

            default:
                throw NotDocked(side);
        }

        return false;
    }

    /// <summary>How a docked side's height is shared between the two panels, while both are on it.</summary>
    /// <remarks>
    /// Asking after <see cref="PanelSide.Floating"/> or <see cref="PanelSide.Hidden"/> throws, for
    /// the same reason as <see cref="WidthOf"/>: a side that is not docked has no share to report.
    /// </remarks>
    public double StackRatioOf(PanelSide side) => side switch
    {
        PanelSide.Left => _leftStackRatio,
        PanelSide.Right => _rightStackRatio,
        _ => throw NotDocked(side)
    };

    /// <summary>
    /// Sets a side's stack ratio, clamped so neither panel is dragged off its one-row height,
    /// and reports whether that changed it.
    /// </summary>
    /// <remarks>
    /// Pure-model mutation, mirroring <see cref="SetWidth"/> exactly — persistence stays the
    /// caller's job.
    /// </remarks>
    public bool SetStackRatio(PanelSide side, double ratio)
    {
        if (double.IsFinite(ratio) is false)
        {
            return false;
        }

        // With the ratio between 0.15 and 0.85, each of two stacked panels keeps at least 15% of
        // the dock height.
        double clamped = Math.Clamp(ratio, MinStackRatio, MaxStackRatio);

        switch (side)
        {
            case PanelSide.Left:
                if (_leftStackRatio != clamped)
                {
                    _leftStackRatio = clamped;
                    return true;
                }

                break;

            case PanelSide.Right:
                if (_rightStackRatio != clamped)
                {
                    _rightStackRatio = clamped;
                    return true;
                }

                break;

            default:
                throw NotDocked(side);
        }

        return false;
    }

    /// <summary>The panels shown on a side, top before bottom when the side is stacked.</summary>
    /// <remarks>
    /// Empty for <see cref="PanelSide.Floating"/> and <see cref="PanelSide.Hidden"/>: a panel on
    /// either of those has no stack to be in.
    /// </remarks>
    public IReadOnlyList<PanelId> PanelsOn(PanelSide side) => side switch
    {
        PanelSide.Left => _leftOrder.Where(panel => SideOf(panel) == PanelSide.Left).ToList(),
        PanelSide.Right => _rightOrder.Where(panel => SideOf(panel) == PanelSide.Right).ToList(),
        _ => Array.Empty<PanelId>()
    };

    /// <summary>True while there is an order to swap: more than one panel is on the side.</summary>
    public bool CanSwapStackOrder(PanelSide side) => PanelsOn(side).Count > 1;

    /// <summary>
    /// Reverses the order the side's panels are built in, and reports whether that changed
    /// anything. The panels keep their sides; only the pair's order changes.
    /// </summary>
    public bool SwapStackOrder(PanelSide side)
    {
        if (CanSwapStackOrder(side) is false)
        {
            return false;
        }

        List<PanelId> order = side == PanelSide.Left ? _leftOrder : _rightOrder;
        IReadOnlyList<PanelId> shown = PanelsOn(side);
        // Each shown panel is in the order list, since SetStackOrder and ResetToDefaults always
        // keep every panel in it.
        List<int> slots = shown.Select(panel => order.IndexOf(panel)).ToList();

        for (int index = 0; index < slots.Count; index++)
        {
            // Writes the shown panels back in reverse into the slots they held, so panels on
            // other sides keep their positions in this order. With order [Palette, Properties]
            // both on Left, slots are [0, 1] and the order becomes [Properties, Palette].
            order[slots[index]] = shown[^(index + 1)];
        }

        return true;
    }

    /// <summary>
    /// Returns every side to the arrangement the application shipped with: the palette down the
    /// left, the properties down the right, both with the well-worn widths.
    /// </summary>
    public void ResetToDefaults()
    {
        // Placements are cleared before refilling, so any stored float bounds are dropped along
        // with the sides.
        _placements.Clear();

        foreach (PanelId panel in Panels)
        {
            _placements[panel] = PanelPlacement.On(DefaultSideOf(panel));
        }

        // The stack order is part of where the panels are, so a reset puts it back too.
        _leftOrder.Clear();
        // Both sides start with the same full order; which panels show is decided by their sides,
        // not by which order list they are in.
        _leftOrder.AddRange(Panels);

        _rightOrder.Clear();
        _rightOrder.AddRange(Panels);
        _leftWidth = DefaultLeftWidth;
        _rightWidth = DefaultRightWidth;
        _leftStackRatio = DefaultStackRatio;
        _rightStackRatio = DefaultStackRatio;
    }

    /// <summary>True when nothing has been moved away from the default arrangement.</summary>
    public bool IsDefault =>
        _leftWidth == DefaultLeftWidth
        && _rightWidth == DefaultRightWidth
        && _leftStackRatio == DefaultStackRatio
        && _rightStackRatio == DefaultStackRatio
        && _leftOrder.SequenceEqual(Panels)
        && _rightOrder.SequenceEqual(Panels)
        && Panels.All(panel => Placement(panel) == PanelPlacement.On(DefaultSideOf(panel)));

    /// <summary>The side each panel is on before anyone has moved it.</summary>
    public static PanelSide DefaultSideOf(PanelId panel) => panel == PanelId.Palette
        ? PanelSide.Left
        : PanelSide.Right;

    /// <summary>
    /// Replaces one side's stack order with a saved one, keeping only the panels that are real
    /// and are there — a saved file predating a panel, or naming one that no longer exists,
    /// cannot silently drop it from the arrangement.
    /// </summary>
    internal void SetStackOrder(PanelSide side, IEnumerable<PanelId> order)
    {
        List<PanelId> target = side switch
        {
            PanelSide.Left => _leftOrder,
            PanelSide.Right => _rightOrder,
            _ => throw NotDocked(side)
        };

        List<PanelId> kept = new();
        // Unknown panels and repeats are dropped, keeping the first occurrence.
        foreach (PanelId panel in order)
        {
            if (Panels.Contains(panel) && kept.Contains(panel) is false)
            {
                kept.Add(panel);
            }
        }

        // Any panel missing from the saved order is appended in the fixed panel order, so the list
        // always holds every panel exactly once.
        foreach (PanelId panel in Panels)
        {
            if (kept.Contains(panel) is false)
            {
                kept.Add(panel);
            }
        }

        target.Clear();
        target.AddRange(kept);
    }

    /// <summary>A side's stack order, for persistence.</summary>
    internal IReadOnlyList<PanelId> StackOrder(PanelSide side) => side switch
    {
        PanelSide.Left => _leftOrder,
        PanelSide.Right => _rightOrder,
        _ => throw NotDocked(side)
    };

    private static ArgumentOutOfRangeException NotDocked(PanelSide side) =>
        new(nameof(side), side, "Only the docked sides have a width, a stack ratio and an order.");
}
