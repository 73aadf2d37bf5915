/*
 * A WPF strip that shows editable fields for whatever is selected on a SymbolEditorSurface and
 * turns each field change into a DraftEdits call. Sync reads the surface's draft and selection,
 * writes their values into the controls and shows the pin, graphic or text group, or only a note.
 * Control events call the public Apply* methods, which all go through Apply: it checks the
 * selection's kind, runs the edit, and then either shows the refusal or commits the new draft
 * under its label. The _syncing flag separates Sync's own writes to the controls from the user's
 * edits.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Torlalia.Core.Symbols;
using Torlalia.App.Rendering;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The stripped inspector (§17.3): when something is selected, a little strip at the top of the
/// drawing names the pin and sets the line weight, filled, text and text height. A refused field
/// change shows its reason under the fields.
/// </summary>
public sealed class SymbolInspector : UserControl
{
    // A field the authoring browser can find by AutomationId rather than by pixel.
    public const string PinIdField = "Pin.Id";
    /// <summary>
    /// The remaining ids follow the same pattern; the Build*Fields methods set them as
    /// AutomationIds, and the CommitTextBox fields also carry them as FieldId.
    /// </summary>
    public const string PinLabelField = "Pin.Label";
    public const string PinDirectionField = "Pin.Direction";
    public const string PinLabelDxField = "Pin.LabelDx";
    public const string PinLabelDyField = "Pin.LabelDy";
    public const string WeightField = "Graphic.Weight";
    public const string FillField = "Graphic.Fill";
    public const string TextField = "Graphic.Text";
    public const string TextHeightField = "Graphic.TextHeight";

    /// <summary>
    /// The inspector keeps no copy of the draft; Sync and Apply read _surface.Draft and
    /// _surface.Selection fresh each time.
    /// </summary>
    private readonly SymbolEditorSurface _surface;
    private readonly TextBlock _heading;
    private readonly TextBlock _note;
    private readonly TextBlock _refusal;
    private readonly StackPanel _pinFields;
    private readonly StackPanel _graphicFields;
    private readonly StackPanel _textFields;
    /// <summary>
    /// Sits inside _graphicFields and is hidden on its own by Sync when DraftEdits.CanFill rejects
    /// the selected graphic.
    /// </summary>
    private readonly StackPanel _fillRow;
    private readonly CommitTextBox _pinId;
    private readonly CommitTextBox _pinLabel;
    private readonly ComboBox _pinDirection;
    private readonly CommitTextBox _pinLabelDx;
    private readonly CommitTextBox _pinLabelDy;
    private readonly ComboBox _weight;
    private readonly CheckBox _fill;
    private readonly CommitTextBox _text;
    private readonly ComboBox _textHeight;
    /// <summary>
    /// Static and frozen, so every inspector instance shares the same read-only brushes.
    /// </summary>
    private static readonly Brush QuietBrush = Frozen(Color.FromRgb(0x60, 0x64, 0x6A));
    private static readonly Brush ProblemBrush = Frozen(Color.FromRgb(0xC0, 0x39, 0x2B));
    private static readonly Brush RuleBrush = Frozen(Color.FromRgb(0xD0, 0xD0, 0xD0));
    /// <summary>
    /// True only while Sync writes values into the controls. Apply and the combo and checkbox
    /// handlers return early while it is set, so setting SelectedItem, Text or IsChecked from the
    /// draft does not loop back into an edit and another Sync.
    /// </summary>
    private bool _syncing;

    public SymbolInspector(SymbolEditorSurface surface)
    {
        ArgumentNullException.ThrowIfNull(surface);
        _surface = surface;
        _heading = PanelChrome.SectionHeader("Selection");
        _note = PanelChrome.Note("");
        // Starts collapsed; ShowRefusal is the only place that sets its text and shows or hides
        // it.
        _refusal = new TextBlock
        {
            Foreground = ProblemBrush, FontSize = PanelChrome.BodyFontSize, TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 6), Visibility = Visibility.Collapsed,
        };
        // All three groups start collapsed; Show makes at most one of them visible.
        _pinFields = new StackPanel { Visibility = Visibility.Collapsed };
        _graphicFields = new StackPanel { Visibility = Visibility.Collapsed };
        _textFields = new StackPanel { Visibility = Visibility.Collapsed };
        _fillRow = new StackPanel();

        _pinId = new CommitTextBox { FieldId = PinIdField };
        _pinLabel = new CommitTextBox { FieldId = PinLabelField };
        // Not editable: its items are every PinDirection value, added in BuildPinFields, so only
        // those can be picked.
        _pinDirection = new ComboBox { Margin = new Thickness(0, 0, 0, 6) };
        _pinLabelDx = new CommitTextBox { FieldId = PinLabelDxField };
        _pinLabelDy = new CommitTextBox { FieldId = PinLabelDyField };
        // Editable, so a weight outside the preferred list can be typed; the LostFocus handler
        // applies the typed text.
        _weight = new ComboBox { IsEditable = true, Margin = new Thickness(0, 0, 0, 6) };
        _fill = new CheckBox { Content = "Filled", Margin = new Thickness(0, 0, 0, 6) };
        _text = new CommitTextBox { FieldId = TextField };
        _textHeight = new ComboBox { IsEditable = true, Margin = new Thickness(0, 0, 0, 6) };

        // These run after every control is constructed, because they add the controls to panels
        // and attach their event handlers.
        BuildPinFields();
        BuildGraphicFields();
        BuildTextFields();

        var body = new StackPanel { Margin = new Thickness(10, 0, 10, 4) };
        body.Children.Add(_heading);
        body.Children.Add(_note);
        body.Children.Add(_pinFields);
        body.Children.Add(_graphicFields);
        body.Children.Add(_textFields);
        // The refusal goes last, so it shows under whichever field group is visible.
        body.Children.Add(_refusal);
        Content = new Border { BorderBrush = RuleBrush, BorderThickness = new Thickness(0, 0, 0, 1), Child = body };
        AutomationProperties.SetName(this, "Selection inspector");

        // A new selection clears any refusal, since it was about the previous item. A draft change
        // keeps the refusal and only resyncs the fields. The Sync below makes the strip match the
        // surface's state at construction.
        _surface.SelectionChanged += () => { ShowRefusal(null); Sync(); };
        _surface.DraftChanged += Sync;
        Sync();
    }

    /// <summary>The reason the last refused field change gave; null when none.</summary>
    public string? Refusal { get; private set; }

    /// <summary>The item the strip is dressed for, if any.</summary>
    public DraftItem? Subject => _surface.Selection;

    // ---- wiring the fields to the engine ------------------------------------

    public bool ApplyPinId(string id) => Apply(index => DraftEdits.RenamePin(_surface.Draft, index, id), DraftItemKind.Pin);

    /// <summary>
    /// Each Apply* wraps one DraftEdits call and names the item kind it expects. It returns false
    /// when the edit is refused or when the selection is not of that kind.
    /// </summary>
    public bool ApplyPinLabel(string label) => Apply(index => DraftEdits.RelabelPin(_surface.Draft, index, label), DraftItemKind.Pin);

    /// <summary>
    /// The direction comes from the combo as a PinDirection value, not as typed text.
    /// </summary>
    public bool ApplyPinDirection(PinDirection direction) => Apply(index => DraftEdits.TurnPin(_surface.Draft, index, direction), DraftItemKind.Pin);

    /// <summary>The page millimetres of the typed nudge; blank is none.</summary>
    public bool ApplyPinLabelDx(string typed) => Apply(index => DraftEdits.SetPinLabelDx(_surface.Draft, index, typed), DraftItemKind.Pin);

    /// <summary>
    /// Like the X nudge, the raw typed text is passed to DraftEdits unparsed; any complaint about
    /// it comes back as the result's Refusal.
    /// </summary>
    public bool ApplyPinLabelDy(string typed) => Apply(index => DraftEdits.SetPinLabelDy(_surface.Draft, index, typed), DraftItemKind.Pin);

    /// <summary>
    /// Weight and fill apply to non-text graphics. Text and height, below, use the same Graphic
    /// kind, because Sync tells text primitives apart by type and not by kind.
    /// </summary>
    public bool ApplyWeight(string typed) => Apply(index => DraftEdits.SetWeight(_surface.Draft, index, typed), DraftItemKind.Graphic);

    public bool ApplyFill(bool filled) => Apply(index => DraftEdits.SetFill(_surface.Draft, index, filled), DraftItemKind.Graphic);

    public bool ApplyText(string text) => Apply(index => DraftEdits.SetText(_surface.Draft, index, text), DraftItemKind.Graphic);

    public bool ApplyTextHeight(string typed) => Apply(index => DraftEdits.SetTextHeight(_surface.Draft, index, typed), DraftItemKind.Graphic);

    /// <summary>
    /// Returns false without running the edit while syncing, with nothing selected, or when the
    /// selection is of another kind. For example, a weight applied while a pin is selected is
    /// dropped, and no refusal is shown.
    /// </summary>
    private bool Apply(Func<int, DraftEditResult> edit, DraftItemKind expected)
    {
        if (_syncing || _surface.Selection is not DraftItem subject || subject.Kind != expected) return false;
        var result = edit(subject.Index);
        // A refused edit commits nothing. The reason is shown under the fields and on the status
        // line, and Sync rewrites the fields from the draft, which has not changed.
        if (result.Refusal is string reason)
        {
            ShowRefusal(reason);
            _surface.SetStatus(reason);
            Sync();
            return false;
        }
        ShowRefusal(null);
        // Commits only when the result holds both a draft and a label. A result with neither a
        // refusal nor both of these still clears any refusal and returns true, but changes
        // nothing.
        if (result.Draft is { } draft && result.Label is { } label)
        {
            _surface.Commit(draft, label);
            // The status line shows the label with a full stop added, e.g. a label "Rename pin"
            // shows "Rename pin.".
            _surface.SetStatus(label + ".");
            _surface.Invalidate();
        }
        // Resyncs so the fields show the values as the committed draft now holds them.
        Sync();
        return true;
    }

    private void BuildPinFields()
    {
        _pinFields.Children.Add(PanelChrome.FieldLabel("Pin id"));
        _pinFields.Children.Add(_pinId);
        _pinFields.Children.Add(PanelChrome.FieldLabel("Label"));
        _pinFields.Children.Add(_pinLabel);
        _pinFields.Children.Add(PanelChrome.FieldLabel("Direction (outward)"));
        _pinFields.Children.Add(_pinDirection);
        _pinFields.Children.Add(PanelChrome.FieldLabel("Label nudge X / Y (mm)"));
        _pinFields.Children.Add(NudgeRow());
        _pinFields.Children.Add(PanelChrome.Note(
            "Where the terminal designation prints, measured from the house position (§9: 1 mm clear of the stub). Blank is none. "
            + $"Dragging the label on the drawing writes the same nudge, in {DraftEdits.FormatWeight(SymbolDrafting.LabelNudgeSnapMm)} mm steps."));
        // Filling the combo with the enum values lets Sync select an item directly from
        // pin.Direction.
        foreach (var direction in Enum.GetValues<PinDirection>()) _pinDirection.Items.Add(direction);

        AutomationProperties.SetAutomationId(_pinId, PinIdField);
        AutomationProperties.SetAutomationId(_pinLabel, PinLabelField);
        AutomationProperties.SetAutomationId(_pinDirection, PinDirectionField);
        AutomationProperties.SetAutomationId(_pinLabelDx, PinLabelDxField);
        AutomationProperties.SetAutomationId(_pinLabelDy, PinLabelDyField);
        AutomationProperties.SetName(_pinId, "Pin id");
        AutomationProperties.SetName(_pinLabel, "Pin label");
        AutomationProperties.SetName(_pinDirection, "Pin direction");
        AutomationProperties.SetName(_pinLabelDx, "Pin label nudge X in millimetres");
        AutomationProperties.SetName(_pinLabelDy, "Pin label nudge Y in millimetres");
        _pinId.Committed += value => ApplyPinId(value);
        _pinLabel.Committed += value => ApplyPinLabel(value);
        _pinLabelDx.Committed += value => ApplyPinLabelDx(value);
        _pinLabelDy.Committed += value => ApplyPinLabelDy(value);
        // SelectedItem is null when the selection is cleared; the pattern match then skips the
        // edit.
        _pinDirection.SelectionChanged += (_, _) =>
        { if (!_syncing && _pinDirection.SelectedItem is PinDirection direction) ApplyPinDirection(direction); };
    }

    /// <summary>The two nudge boxes side by side.</summary>
    private UIElement NudgeRow()
    {
        // Two equal star columns hold the X and Y boxes, with a fixed 6-unit spacer column between
        // them.
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(_pinLabelDx, 0);
        Grid.SetColumn(_pinLabelDy, 2);
        row.Children.Add(_pinLabelDx);
        row.Children.Add(_pinLabelDy);
        return row;
    }

    private void BuildGraphicFields()
    {
        _graphicFields.Children.Add(PanelChrome.FieldLabel("Line weight (mm)"));
        _graphicFields.Children.Add(_weight);
        _graphicFields.Children.Add(PanelChrome.Note("AS 1100 preferred weights. 0.35 is all symbol linework; 0.25 is fine internal detail (§6)."));
        _fillRow.Children.Add(_fill);
        _fillRow.Children.Add(PanelChrome.Note("A filled shape paints solid in the same ink and still draws its outline — the diode triangle, the CT arrowhead, the timer half-disc. A filled polyline closes itself."));
        _graphicFields.Children.Add(_fillRow);
        // The list entries are formatted with FormatWeight, the same formatter Sync uses to write
        // the current weight into the box.
        foreach (var weight in SymbolDrafting.PreferredWeightsMm) _weight.Items.Add(DraftEdits.FormatWeight(weight));

        AutomationProperties.SetAutomationId(_weight, WeightField);
        AutomationProperties.SetName(_weight, "Line weight in millimetres");
        AutomationProperties.SetAutomationId(_fill, FillField);
        AutomationProperties.SetName(_fill, "Filled");
        // Both Checked and Unchecked call ApplyFillFromBox, which reads the box's state rather
        // than taking it from the event.
        _fill.Checked += (_, _) => ApplyFillFromBox();
        _fill.Unchecked += (_, _) => ApplyFillFromBox();
        // Picking from the dropdown applies at once. Typing applies only when the box loses focus,
        // and then the box's Text is used.
        _weight.SelectionChanged += (_, _) => { if (!_syncing && _weight.SelectedItem is string text) ApplyWeight(text); };
        _weight.LostFocus += (_, _) => { if (!_syncing) ApplyWeight(_weight.Text); };
    }

    private void BuildTextFields()
    {
        _textFields.Children.Add(PanelChrome.FieldLabel("Text"));
        _textFields.Children.Add(_text);
        _textFields.Children.Add(PanelChrome.FieldLabel("Character height (mm)"));
        _textFields.Children.Add(_textHeight);
        _textFields.Children.Add(PanelChrome.Note("AS 1100 preferred heights. 3.5 is artwork letters; 5 is the M inside a motor (§6). The point is the horizontal centre and the baseline (§8)."));
        _textFields.Children.Add(PanelChrome.Note("Artwork text does not rotate or mirror with the symbol — it is only translated, so a letter that sits right at 0° can end up beside or across the body at 90°. §17.5 keeps artwork text to rotation-symmetric bodies centred on the origin (a motor circle, a lamp); on any other body, say it geometrically or put it in an attribute slot."));
        // Heights use the same FormatWeight formatting that Sync writes into the box.
        foreach (var height in SymbolDrafting.PreferredHeightsMm) _textHeight.Items.Add(DraftEdits.FormatWeight(height));

        AutomationProperties.SetAutomationId(_text, TextField);
        AutomationProperties.SetName(_text, "Artwork text");
        AutomationProperties.SetAutomationId(_textHeight, TextHeightField);
        AutomationProperties.SetName(_textHeight, "Character height in millimetres");
        _text.Committed += value => ApplyText(value);
        _textHeight.SelectionChanged += (_, _) => { if (!_syncing && _textHeight.SelectedItem is string text) ApplyTextHeight(text); };
        _textHeight.LostFocus += (_, _) => { if (!_syncing) ApplyTextHeight(_textHeight.Text); };
    }

    private void ApplyFillFromBox()
    {
        // IsChecked is a nullable bool; comparing it to true counts an indeterminate state as not
        // filled.
        if (!_syncing) ApplyFill(_fill.IsChecked == true);
    }

    // ---- shape the strip for what is selected -------------------------------

    private void Sync()
    {
        // The flag is cleared in the finally block, so each early return in the switch below also
        // ends the syncing state.
        _syncing = true;
        try
        {
            var draft = _surface.Draft;
            if (_surface.Selection is DraftItem subject)
            {
                switch (subject.Kind)
                {
                    // Each case also checks that the index is in range for its list. A stale
                    // index, or a kind with no case here, falls through to the "Nothing selected"
                    // note below.
                    case DraftItemKind.Pin when subject.Index >= 0 && subject.Index < draft.Pins.Count:
                        var pin = draft.Pins[subject.Index];
                        _pinId.Baseline = pin.Id;
                        _pinLabel.Baseline = pin.Label;
                        _pinDirection.SelectedItem = pin.Direction;
                        _pinLabelDx.Baseline = DraftEdits.FormatWeight(pin.LabelDx);
                        _pinLabelDy.Baseline = DraftEdits.FormatWeight(pin.LabelDy);
                        Show(pin: true, graphic: false, text: false, note: null);
                        return;
                    case DraftItemKind.Graphic when subject.Index >= 0 && subject.Index < draft.Graphics.Count:
                        var graphic = draft.Graphics[subject.Index];
                        // Text primitives get the text group instead of the weight and fill group.
                        if (graphic is TextPrimitive artwork)
                        {
                            _text.Baseline = artwork.Text;
                            // The height combo's Text is set directly rather than through
                            // SelectedItem, so the height can be one that is not in the preferred
                            // list.
                            _textHeight.Text = DraftEdits.FormatWeight(artwork.HeightMm);
                            Show(pin: false, graphic: false, text: true, note: null);
                            return;
                        }
                        _weight.Text = DraftEdits.FormatWeight(graphic.WeightMm);
                        _fill.IsChecked = graphic.IsFilled();
                        // The checkbox value is still written when the row is hidden, so it is
                        // correct if the row shows again.
                        _fillRow.Visibility = DraftEdits.CanFill(graphic) ? Visibility.Visible : Visibility.Collapsed;
                        Show(pin: false, graphic: true, text: false, note: null);
                        return;
                    // Anchor slots have no fields in this strip. They show a note naming their key
                    // instead.
                    case DraftItemKind.Slot when subject.Index >= 0 && subject.Index < draft.Slots.Count:
                        Show(pin: false, graphic: false, text: false,
                            note: draft.Slots[subject.Index].Key + " anchor — drag it to move where the text prints. Its key is chosen when it is placed.");
                        return;
                }
            }
            Show(pin: false, graphic: false, text: false,
                note: "Nothing selected. Click a pin to name it, or a stroke to set its weight.");
        }
        finally { _syncing = false; }
    }

    /// <summary>
    /// Shows at most one field group at a time. A null note hides the note line, and any text shows
    /// it.
    /// </summary>
    private void Show(bool pin, bool graphic, bool text, string? note)
    {
        _pinFields.Visibility = pin ? Visibility.Visible : Visibility.Collapsed;
        _graphicFields.Visibility = graphic ? Visibility.Visible : Visibility.Collapsed;
        _textFields.Visibility = text ? Visibility.Visible : Visibility.Collapsed;
        _note.Text = note ?? "";
        _note.Visibility = note == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Refusal and the red text block are set together, so the public property always matches what
    /// is on screen.
    /// </summary>
    private void ShowRefusal(string? reason)
    {
        Refusal = reason;
        _refusal.Text = reason ?? "";
        _refusal.Visibility = reason == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// A frozen WPF brush is read-only and can be used from any thread, which lets the static
    /// brushes be shared.
    /// </summary>
    private static Brush Frozen(Color colour)
    {
        var brush = new System.Windows.Media.SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }
}
