using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Validation;

namespace Torlalia.App.Views;

/// <summary>
/// Check-project dialog: runs the document's validation over the whole project and lists the
/// findings. Double-clicking one jumps to the offending element. Re-runnable, so you can fix
/// as you go.
/// </summary>
public sealed class CheckProjectWindow : Window
{
    private readonly AppDocument _document;
    private readonly Action<PageId?, ElementId?> _navigate;
    private readonly ListView _list = new();
    private readonly TextBlock _summary = new() { Margin = new Thickness(10, 8, 10, 8) };

    public CheckProjectWindow(AppDocument document, Action<PageId?, ElementId?> navigate)
    {
        _document = document;
        _navigate = navigate;

        Title = "Check Project";
        Width = 640;
        Height = 420;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var grid = new GridView();
        grid.Columns.Add(Column("Severity", nameof(FindingRow.Severity), 80));
        grid.Columns.Add(Column("Rule", nameof(FindingRow.Rule), 170));
        grid.Columns.Add(Column("Finding", nameof(FindingRow.Message), 350));
        _list.View = grid;
        _list.MouseDoubleClick += (_, _) => NavigateToSelection();

        var recheck = new Button
        {
            Content = " Re-check ",
            Margin = new Thickness(10, 0, 10, 8),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        recheck.Click += (_, _) => Run();

        // Dock settings must precede adding the list last, since the last child of a DockPanel
        // fills the remaining space.
        DockPanel.SetDock(_summary, Dock.Top);
        DockPanel.SetDock(recheck, Dock.Bottom);
        var panel = new DockPanel();
        panel.Children.Add(_summary);
        panel.Children.Add(recheck);
        panel.Children.Add(_list);
        Content = panel;

        Run();
    }

    private static GridViewColumn Column(string header, string binding, double width)
    {
        return new GridViewColumn
        {
            Header = header,
            Width = width,
            DisplayMemberBinding = new Binding(binding)
        };
    }

    /// <summary>
    /// Rebuilds the list from scratch on every call, so re-checking after edits never shows stale
    /// findings.
    /// </summary>
    private void Run()
    {
        // Sorts by the severity enum's order, so whatever value the enum declares first lists at
        // the top.
        var findings = _document.Validation.Run(_document.Project)
            .OrderBy(f => f.Severity).ToList();
        _list.ItemsSource = findings.Select(f =>
            new FindingRow(f.Severity.ToString(), f.RuleId, f.Message, f)).ToList();

        int errors = findings.Count(f => f.Severity == ValidationSeverity.Error);
        int warnings = findings.Count(f => f.Severity == ValidationSeverity.Warning);
        _summary.Text = findings.Count == 0
            ? "No findings — the project passes every check."
            : $"{errors} error(s), {warnings} warning(s), {findings.Count - errors - warnings} note(s). " +
              "Double-click a finding to go to it.";
    }

    /// <summary>
    /// Findings with neither a page nor an element have nowhere to go, so a double-click on them
    /// does nothing.
    /// </summary>
    private void NavigateToSelection()
    {
        if (_list.SelectedItem is FindingRow { Finding: { } finding } &&
            (finding.PageId is not null || finding.ElementId is not null))
        {
            _navigate(finding.PageId, finding.ElementId);
        }
    }

    /// <summary>
    /// Keeps the original finding beside the display strings so navigation can read its page and
    /// element ids.
    /// </summary>
    private sealed record FindingRow(
        string Severity,
        string Rule,
        string Message,
        ValidationFinding Finding);
}
