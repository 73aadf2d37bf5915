/*
 * Turns icon names into WPF vector elements by looking up path data in a static table. Make
 * handles the one composite key by layering two table entries in a Grid, and passes every other
 * name straight to Single. Single parses the entry's path data, scales it from the 24 unit grid to
 * the requested size, and paints it with the shared frozen Ink brush as either a fill or a
 * round-capped stroke.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Torlalia.App.Ribbon;

/// <summary>Ribbon and canvas overlay icons as 24x24 stroke glyphs.</summary>
/// <remarks>
/// These are <b>vector paths</b>, not images or a font, so a glyph keeps a
/// legible shape at any size and DPI. Every icon is one path on a 24 unit grid,
/// except <c>"linked-lines"</c>, which is two.
/// </remarks>
public static class RibbonIcons {
    /// <summary>Ink #31404E.</summary>
    public static readonly Brush Ink = Frozen("#31404E");

    /// <summary>
    /// Build an icon at <paramref name="size"/> DIPs. The path is authored on a
    /// 24 unit grid and scaled with a <see cref="ScaleTransform"/>.
    /// </summary>
    /// <param name="name">The icon's key. <c>"linked-lines"</c> returns a two-path
    /// group, not a single glyph.</param>
    public static FrameworkElement Make(string name, double size) {
        // Both children are given the same square size, so the Grid overlays them in its single
        // cell: the two box outlines from "linked-lines" and the short connector strokes from
        // "linked-lines-dash".
        if (name == "linked-lines") {
            var group = new Grid { Width = size, Height = size };
            group.Children.Add(Single("linked-lines", size));
            group.Children.Add(Single("linked-lines-dash", size));
            return group;
        }

        // Any other key is built alone, including "linked-lines-dash", which then comes back
        // without its boxes.
        return Single(name, size);
    }

    /// <summary>One 24 unit path, scaled to <paramref name="size"/>.</summary>
    private static Path Single(string name, double size) {
        // The dictionary indexer throws KeyNotFoundException for a name that is not in the table;
        // there is no fallback glyph.
        var (data, fill, dashed) = Table[name];

        // Stretch None with a 24x24 box keeps the geometry in its authored units. Because the
        // scale is a LayoutTransform rather than a RenderTransform, the parent also lays the
        // element out at the scaled size, so size 32 gives a factor of about 1.333 and a 32x32
        // element.
        var path = new Path {
            Data = Geometry.Parse(data),
            Width = 24,
            Height = 24,
            Stretch = Stretch.None,
            // A vector at an arbitrary size has no pixel grid to align to.
            SnapsToDevicePixels = false,
            LayoutTransform = new ScaleTransform(size / 24.0, size / 24.0)
        };

        // Among the table's entries, only "pointer" sets Fill, so it is drawn as a solid shape
        // with no stroke.
        if (fill) {
            path.Fill = Ink;
        } else {
            path.Stroke = Ink;
            // The thickness is in grid units and is scaled with the path, so at size 48 it renders
            // about 3.4 DIPs wide.
            path.StrokeThickness = 1.7;
            path.StrokeStartLineCap = PenLineCap.Round;
            path.StrokeEndLineCap = PenLineCap.Round;
            path.StrokeLineJoin = PenLineJoin.Round;
            // Among the table's entries, only "location" sets Dashed.
            if (dashed) {
                // WPF measures dash arrays in multiples of the stroke thickness, so this gives
                // roughly 3.2 units of dash and 2.4 units of gap on the 24 unit grid.
                path.StrokeDashArray = new DoubleCollection { 1.9, 1.4 };
            }
        }

        // A new Path is built on every call because a WPF element can have only one parent, so one
        // icon instance cannot be shared between two ribbon buttons.
        return path;
    }

    /// <summary>Path data (24 unit grid) for every glyph, keyed by icon name.</summary>
    private static readonly Dictionary<string, (string Data, bool Fill, bool Dashed)> Table = new() {
        ["save"] = ("M6 4 h9 l5 5 v9 a2 2 0 0 1 -2 2 H6 a2 2 0 0 1 -2 -2 V6 a2 2 0 0 1 2 -2 Z M8 4 v5 h7 V4 M7 20 v-6 h10 v6",
            Fill: false, Dashed: false),
        ["undo"] = ("M7 6 4 9 7 12 M4 9 H14 a5 5 0 0 1 0 10 H10",
            Fill: false, Dashed: false),
        ["redo"] = ("M17 6 20 9 17 12 M20 9 H10 a5 5 0 0 0 0 10 H14",
            Fill: false, Dashed: false),
        ["paste"] = ("M6 5 h12 v16 H6 Z M9 3 h6 v4 H9 Z M9 12 h6 M9 15 h6 M9 18 h4",
            Fill: false, Dashed: false),
        ["copy"] = ("M4.5 4.5 h10 v12 h-10 Z M9.5 8.5 h10 v12 h-10 Z",
            Fill: false, Dashed: false),
        ["delete"] = ("M4 7 h16 M10 4.5 h4 M6.5 7 l1 13 h9 l1 -13",
            Fill: false, Dashed: false),
        ["pointer"] = ("M6 3 18 12 12.6 13.4 15 19.5 12 20.7 9.8 14.6 6 17 Z",
            Fill: true, Dashed: false),
        ["wire"] = ("M3.5 17 h6 V7 h11 M3.5 17 m-1.4 0 a1.4 1.4 0 1 0 2.8 0 a1.4 1.4 0 1 0 -2.8 0 M20.5 7 m-1.4 0 a1.4 1.4 0 1 0 2.8 0 a1.4 1.4 0 1 0 -2.8 0",
            Fill: false, Dashed: false),
        ["text"] = ("M5 5 h14 M12 5 v14 M9 19 h6",
            Fill: false, Dashed: false),
        ["link"] = ("M5.5 12 m-2.2 0 a2.2 2.2 0 1 0 4.4 0 a2.2 2.2 0 1 0 -4.4 0 M8 12 h9 M14 8 l4 4 -4 4",
            Fill: false, Dashed: false),
        ["location"] = ("M4 6 h16 v12 H4 Z",
            Fill: false, Dashed: true),
        ["zoom-fit"] = ("M10.5 10.5 m-5.5 0 a5.5 5.5 0 1 0 11 0 a5.5 5.5 0 1 0 -11 0 M14.8 14.8 l5 5 M3 6 V3 h3 M18 3 h3 v3",
            Fill: false, Dashed: false),
        ["zoom-100"] = ("M3 6 h18 v12 H3 Z M9 10 v4 M15 10 v4 M12 11.3 v.2 M12 12.8 v.2",
            Fill: false, Dashed: false),
        ["panels"] = ("M3 5 h18 v14 H3 Z M9 5 v14",
            Fill: false, Dashed: false),
        ["linked-lines"] = ("M2.5 9 h5 v6 h-5 Z M16.5 9 h5 v6 h-5 Z",
            Fill: false, Dashed: false),
        ["linked-lines-dash"] = ("M8.6 12 h1.8 M11.6 12 h1.8 M14.6 12 h1.2",
            Fill: false, Dashed: false),
        ["xref"] = ("M5 9 a7 7 0 0 1 13 -1 M18 4 v4 h-4 M19 15 a7 7 0 0 1 -13 1 M6 20 v-4 h4",
            Fill: false, Dashed: false),
        ["schedule"] = ("M3.5 4 h17 v16 h-17 Z M3.5 9.5 h17 M3.5 14.5 h17 M9.5 4 v16",
            Fill: false, Dashed: false),
        ["check"] = ("M12 12 m-8.5 0 a8.5 8.5 0 1 0 17 0 a8.5 8.5 0 1 0 -17 0 M8 12.5 l3 3 5.5 -6.5",
            Fill: false, Dashed: false),
        ["strips"] = ("M1.5 12 h2.5 M8.6 12 h1.1 M14.3 12 h1.1 M20 12 h2.5 M4 8.5 h4.6 v7 H4 Z M9.7 8.5 h4.6 v7 H9.7 Z M15.4 8.5 h4.6 v7 h-4.6 Z",
            Fill: false, Dashed: false),
        ["plug"] = ("M12 6 h8 v12 h-8 Z M3 9.5 h9 M3 14.5 h9",
            Fill: false, Dashed: false),
        ["wire-numbers"] = ("M4 4 h8 l8 8 -8 8 H4 Z M8.5 8.5 m-1.3 0 a1.3 1.3 0 1 0 2.6 0 a1.3 1.3 0 1 0 -2.6 0",
            Fill: false, Dashed: false),
        ["revisions"] = ("M20 12 a8 8 0 1 1 -3 -6.2 M20 4 v4 h-4 M12 8 v4.5 l3 2",
            Fill: false, Dashed: false),
        ["symbol-editor"] = ("M3.5 3.5 h12 v12 h-12 Z M12 20 l8 -8 1.5 1.5 -8 8 H12 Z",
            Fill: false, Dashed: false),
        ["plc"] = ("M4 5.5 h16 v12.5 H4 Z M8 2.5 v3 M12 2.5 v3 M16 2.5 v3 M8 18 v3 M12 18 v3 M16 18 v3",
            Fill: false, Dashed: false),
        ["update"] = ("M12 3 v11 M7.5 9.5 12 14 l4.5 -4.5 M4 16 v4 h16 v-4",
            Fill: false, Dashed: false),
        ["how-to"] = ("M12 12 m-8.5 0 a8.5 8.5 0 1 0 17 0 a8.5 8.5 0 1 0 -17 0 M9.6 9.2 a2.5 2.5 0 1 1 3.6 2.4 c-.8 .4 -1.2 .9 -1.2 1.9 M12 16.4 v.2",
            Fill: false, Dashed: false),
        ["about"] = ("M12 12 m-8.5 0 a8.5 8.5 0 1 0 17 0 a8.5 8.5 0 1 0 -17 0 M12 11 v5 M12 7.6 v.2",
            Fill: false, Dashed: false)
    };

    /// <summary>
    /// Freezing makes the brush unmodifiable and usable from any thread, which lets the single
    /// static Ink brush be shared by every path built here.
    /// </summary>
    private static SolidColorBrush Frozen(string hex) {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}
