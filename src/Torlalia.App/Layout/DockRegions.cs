using System.Windows;
using System.Windows.Controls;
using Torlalia.App.Views;

namespace Torlalia.App.Layout;

/// <summary>
/// Lays the docked panels out left and right of the centre in the shell's region grid, with a
/// splitter beside each docked side and one between two panels stacked on a side.
/// </summary>
/// <remarks>
/// A drag is reported once, when the splitter is released, so the store writes the size the user
/// chose rather than every step of the pull.
/// </remarks>
public sealed class DockRegions
{
    private const double SplitterThickness = 4;
    private const string SplitterFill = "#E1E7EC";

    private readonly Grid _regions;
    private readonly UIElement _centre;
    private readonly Dictionary<PanelId, PanelFrame> _frames;

    /// <summary>The stacks built by the last <see cref="Compose"/>, emptied before the next one.</summary>
    private readonly List<Grid> _stacks = [];

    public DockRegions(Grid regions, UIElement centre, Dictionary<PanelId, PanelFrame> frames)
    {
        _regions = regions ?? throw new ArgumentNullException(nameof(regions));
        _centre = centre ?? throw new ArgumentNullException(nameof(centre));
        _frames = frames ?? throw new ArgumentNullException(nameof(frames));
    }

    /// <summary>A docked side's new width, raised when its splitter is released.</summary>
    public event Action<PanelSide, double>? WidthDragged;

    /// <summary>A side's new share for its top panel, raised when the splitter between its two panels is released.</summary>
    public event Action<PanelSide, double>? StackRatioDragged;

    /// <summary>Rebuilds the grid from <paramref name="layout"/>: left dock, centre, right dock.</summary>
    public void Compose(PanelLayout layout)
    {
        // Frames leave the old stacks first; a floating frame keeps its window.
        foreach (var stack in _stacks)
            stack.Children.Clear();
        _stacks.Clear();
        _regions.Children.Clear();
        _regions.ColumnDefinitions.Clear();

        if (layout.PanelsOn(PanelSide.Left).Count > 0)
        {
            AddDock(layout, PanelSide.Left);
            AddSplitter(PanelSide.Left);
        }

        _regions.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_centre, _regions.ColumnDefinitions.Count - 1);
        _regions.Children.Add(_centre);

        if (layout.PanelsOn(PanelSide.Right).Count > 0)
        {
            AddSplitter(PanelSide.Right);
            AddDock(layout, PanelSide.Right);
        }
    }

    private void AddDock(PanelLayout layout, PanelSide side)
    {
        var column = new ColumnDefinition
        {
            Width = new GridLength(layout.WidthOf(side)),
            MinWidth = PanelLayout.MinDockWidth,
            MaxWidth = PanelLayout.MaxDockWidth,
        };
        _regions.ColumnDefinitions.Add(column);

        var stack = new Grid();
        var panels = layout.PanelsOn(side);
        if (panels.Count == 1)
        {
            PanelReparenting.MoveInto(stack, _frames[panels[0]]);
        }
        else
        {
            // Two panels share the side by its stack ratio, with a splitter between them.
            double ratio = layout.StackRatioOf(side);
            var top = new RowDefinition { Height = new GridLength(ratio, GridUnitType.Star), MinHeight = PanelLayout.MinStackedPanelHeight };
            var bottom = new RowDefinition { Height = new GridLength(1 - ratio, GridUnitType.Star), MinHeight = PanelLayout.MinStackedPanelHeight };
            stack.RowDefinitions.Add(top);
            stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stack.RowDefinitions.Add(bottom);

            var upper = _frames[panels[0]];
            PanelReparenting.MoveInto(stack, upper);
            Grid.SetRow(upper, 0);

            var splitter = new GridSplitter
            {
                Height = SplitterThickness,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ResizeDirection = GridResizeDirection.Rows,
                Background = PanelChrome.BrushFor(SplitterFill),
                ResizeBehavior = GridResizeBehavior.PreviousAndNext,
            };
            Grid.SetRow(splitter, 1);
            splitter.DragCompleted += (_, _) => StackRatioDragged?.Invoke(side, Share(top, bottom));
            stack.Children.Add(splitter);

            var lower = _frames[panels[1]];
            PanelReparenting.MoveInto(stack, lower);
            Grid.SetRow(lower, 2);
        }

        Grid.SetColumn(stack, _regions.ColumnDefinitions.Count - 1);
        _regions.Children.Add(stack);
        _stacks.Add(stack);
    }

    private void AddSplitter(PanelSide side)
    {
        _regions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var splitter = new GridSplitter
        {
            Width = SplitterThickness,
            VerticalAlignment = VerticalAlignment.Stretch,
            ResizeDirection = GridResizeDirection.Columns,
            Background = PanelChrome.BrushFor(SplitterFill),
            ResizeBehavior = GridResizeBehavior.PreviousAndNext,
        };
        Grid.SetColumn(splitter, _regions.ColumnDefinitions.Count - 1);
        // The dock is the column before a left splitter and the column after a right one.
        int splitterColumn = _regions.ColumnDefinitions.Count - 1;
        splitter.DragCompleted += (_, _) =>
        {
            var dock = _regions.ColumnDefinitions[side == PanelSide.Left ? splitterColumn - 1 : splitterColumn + 1];
            WidthDragged?.Invoke(side, dock.Width.IsAbsolute ? dock.Width.Value : dock.ActualWidth);
        };
        _regions.Children.Add(splitter);
    }

    /// <summary>The top panel's share of the two rows.</summary>
    private static double Share(RowDefinition top, RowDefinition bottom) =>
        top.Height.IsStar && bottom.Height.IsStar
            ? top.Height.Value / (top.Height.Value + bottom.Height.Value)
            : top.ActualHeight / (top.ActualHeight + bottom.ActualHeight);
}
