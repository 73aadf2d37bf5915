/*
 * Shows a modal WPF window asking whether pasted graphics stay linked to their source devices or
 * to new ones. The two answer buttons store their mode in Choice and close the window. Cancel has
 * no handler of its own and closes the window through IsCancel, so Choice stays null. The static
 * Chooser builds a dialog per question, shows it modally and returns whatever Choice holds once
 * the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using Torlalia.Core;

namespace Torlalia.App.Editing.Clipboard;

/// <summary>
/// The question paste asks when copied graphics are linked to devices: whether the copies stay part of
/// the same devices or are linked to new ones.
/// </summary>
public sealed class PasteDeviceDialog : Window
{
	public PasteDeviceDialog(PasteDeviceQuestion question)
	{
		Title = "Paste";
		SizeToContent = SizeToContent.WidthAndHeight;
		ResizeMode = ResizeMode.NoResize;
		ShowInTaskbar = false;
		WindowStartupLocation = WindowStartupLocation.CenterOwner;
		MinWidth = 380;
		MaxWidth = 520;

		// IsDefault makes Enter pick Same devices.
		var sameButton = new Button { Content = " Same devices ", IsDefault = true, MinWidth = 110, Margin = new Thickness(0, 0, 8, 0) };
		SameButton = sameButton;
		sameButton.Click += (_, _) => Answer(PasteDeviceMode.SameDevices);
		var newButton = new Button { Content = " New devices ", MinWidth = 110, Margin = new Thickness(0, 0, 8, 0) };
		NewButton = newButton;
		newButton.Click += (_, _) => Answer(PasteDeviceMode.NewDevices);
		// Escape or a click closes the dialog through IsCancel without calling Answer, which is
		// how a cancel comes back as a null Choice.
		var cancelButton = new Button { Content = " Cancel ", IsCancel = true, MinWidth = 80 };
		CancelButton = cancelButton;

		var buttons = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(12, 14, 12, 12),
		};
		buttons.Children.Add(SameButton);
		buttons.Children.Add(NewButton);
		buttons.Children.Add(CancelButton);

		var panel = new StackPanel { Margin = new Thickness(12, 12, 12, 0) };
		panel.Children.Add(Paragraph(Headline(question), bold: true));
		// With no source tags, the parenthesised list is left out rather than shown empty.
		panel.Children.Add(Paragraph(question.SourceTags.Count == 0
			? "Same devices — each copy stays part of the device it was copied from."
			: $"Same devices — each copy stays part of the device it was copied from ({Join(question.SourceTags)}).", false));
		// An empty NewTags list means there is no device left to copy, so the text says nothing
		// would be created.
		panel.Children.Add(Paragraph(question.NewTags.Count == 0
			? "New devices — nothing to create: the devices these graphics reference are no longer in the project."
			: $"New devices — creates {Join(question.NewTags)} and links the copies to those instead.", false));

		var dock = new DockPanel();
		// Docking the buttons to the bottom lets the panel, added last, fill the space above them.
		DockPanel.SetDock(buttons, Dock.Bottom);
		dock.Children.Add(buttons);
		dock.Children.Add(panel);
		Content = dock;
	}

	/// <summary>The answer, or <see langword="null"/> when the dialog was cancelled.</summary>
	public PasteDeviceMode? Choice { get; private set; }

	public Button SameButton { get; }

	public Button NewButton { get; }

	public Button CancelButton { get; }

	/// <summary>
	/// The single chooser paste asks through, held here as one instance.
	/// </summary>
	public static IPasteDeviceChooser Chooser { get; } = new WindowChooser();

	private static string Headline(PasteDeviceQuestion question)
	{
		// For example, Graphics = 3 with one source tag reads "3 copied graphics are linked to a
		// device".
		var graphics = question.Graphics == 1 ? "1 copied graphic is" : $"{question.Graphics} copied graphics are";
		var tags = question.SourceTags.Count == 1 ? "a device" : $"{question.SourceTags.Count} devices";
		return $"{graphics} linked to {tags}. What should the copies belong to?";
	}

	private static string Join(IReadOnlyList<string> tags) => string.Join(", ", tags);

	internal static TextBlock Paragraph(string text, bool bold = false) => new()
	{
		Text = text,
		TextWrapping = TextWrapping.Wrap,
		Margin = new Thickness(0, 0, 0, 8),
		FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
	};

	private void Answer(PasteDeviceMode mode)
	{
		Choice = mode;
		Close();
	}

	private sealed class WindowChooser : IPasteDeviceChooser
	{
		public PasteDeviceMode? Ask(PasteDeviceQuestion question)
		{
			var dialog = new PasteDeviceDialog(question);
			var owner = Application.Current?.MainWindow;
			// The owner is set only when the main window exists and is loaded; otherwise the
			// dialog opens without one.
			if (owner?.IsLoaded == true)
			{
				dialog.Owner = owner;
			}

			// ShowDialog blocks until the window closes, so Choice is read only after an answer or
			// a cancel.
			dialog.ShowDialog();
			return dialog.Choice;
		}
	}
}
