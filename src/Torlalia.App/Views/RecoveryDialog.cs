using System.Windows;
using System.Windows.Controls;
using Torlalia.App.Documents;

namespace Torlalia.App.Views;

/// <summary>
/// The start-up question after a session that did not close normally: restore the newest snapshot,
/// discard every snapshot, or decide later. Closing the box is <see cref="RecoveryChoice.Later"/>.
/// </summary>
public sealed class RecoveryDialog : Window
{
    public RecoveryDialog(RecoverySnapshot newest, int count)
    {
        Title = "Recover unsaved work";
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        MinWidth = 380;
        MaxWidth = 520;

        // Restore is the default, so Enter takes the work back; Escape is Later through IsCancel.
        var restore = new Button { Content = " Restore ", IsDefault = true, MinWidth = 90, Margin = new Thickness(0, 0, 8, 0) };
        restore.Click += (_, _) => Answer(RecoveryChoice.Restore);
        var discard = new Button { Content = " Discard all ", MinWidth = 90, Margin = new Thickness(0, 0, 8, 0) };
        discard.Click += (_, _) => Answer(RecoveryChoice.DiscardAll);
        var later = new Button { Content = " Later ", IsCancel = true, MinWidth = 80 };

        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(12, 14, 12, 12),
        };
        buttons.Children.Add(restore);
        buttons.Children.Add(discard);
        buttons.Children.Add(later);

        var panel = new StackPanel { Margin = new Thickness(12, 12, 12, 0) };
        panel.Children.Add(Paragraph("CrossWyers did not close normally, and unsaved work was kept.", bold: true));
        panel.Children.Add(Paragraph($"Restore opens the work last recorded at {newest.Modified.LocalDateTime:g}."));
        if (count > 1)
            panel.Children.Add(Paragraph($"{count - 1} older recovery file(s) are kept as well."));
        panel.Children.Add(Paragraph("Discard all deletes the recovered work. Later keeps it to be offered on the next start."));

        var dock = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Bottom);
        dock.Children.Add(buttons);
        dock.Children.Add(panel);
        Content = dock;
    }

    /// <summary>The answer; <see cref="RecoveryChoice.Later"/> until a button says otherwise.</summary>
    public RecoveryChoice Choice { get; private set; } = RecoveryChoice.Later;

    // The paragraphs read like the paste question's, the other start-of-action box.
    private static TextBlock Paragraph(string text, bool bold = false) =>
        Editing.Clipboard.PasteDeviceDialog.Paragraph(text, bold);

    private void Answer(RecoveryChoice choice)
    {
        Choice = choice;
        Close();
    }
}
