using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torlalia.App.Views;

/// <summary>
/// Single-line field for inspector forms: Enter or losing focus fires
/// <see cref="Committed"/>; Escape restores last commit.
/// </summary>
public sealed class CommitTextBox : TextBox
{
    /// <summary>
    /// Guards against re-entry, since a Committed handler that moves focus would otherwise trigger
    /// a second commit from the focus-loss path.
    /// </summary>
    private bool _committing;

    /// <summary>Which dialog field this box serves (e.g. "device.hierarchy").</summary>
    public string FieldId { get; init; } = "";

    private string _baseline = "";

    public CommitTextBox()
    {
        Padding = new Thickness(2, 1, 2, 1);
        Margin = new Thickness(0, 0, 0, 6);
    }

    /// <summary>Fires when the value changed; the argument is the trimmed new value.</summary>
    public event Action<string>? Committed;

    public string Baseline
    {
        get => _baseline;
        set
        {
            // Null becomes empty and the value is trimmed, matching what Commit compares against.
            _baseline = (value ?? string.Empty).Trim();
            Text = _baseline;
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);

        switch (e.Key)
        {
            case Key.Enter:
                Commit();
                e.Handled = true;
                break;
            case Key.Escape:
                // Escape discards edits without raising Committed, and the caret moves to the end
                // of the restored text.
                Text = _baseline;
                CaretIndex = Text.Length;
                e.Handled = true;
                break;
            default:
                base.OnKeyDown(e);
                break;
        }
    }

    /// <summary>
    /// Focus loss commits too, so tabbing away keeps the edit the same as pressing Enter.
    /// </summary>
    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        Commit();
        base.OnLostKeyboardFocus(e);
    }

    private void Commit()
    {
        if (_committing)
        {
            return;
        }

        string value = Text.Trim();
        // Ordinal comparison after trimming: adding only surrounding spaces is no change, but a
        // case change still commits.
        if (string.Equals(value, _baseline, StringComparison.Ordinal))
        {
            return;
        }

        _committing = true;
        try
        {
            // The baseline is updated before invoking handlers, so a handler that resets Baseline
            // wins over this value.
            _baseline = value;
            Text = value;
            Committed?.Invoke(value);
        }
        finally
        {
            _committing = false;
        }
    }
}
