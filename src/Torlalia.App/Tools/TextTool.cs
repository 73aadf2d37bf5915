using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Geometry;
using Torlalia.App.Views;

namespace Torlalia.App.Tools;

// The free-text tool. One click places a note at the base grid with the
// smallest preset height and selects it, so its words are typed in the
// properties panel; then the pointer comes back, as after a location.
public sealed class TextTool : ITool
{
    public const string DefaultText = "TEXT";

    public string Name => "Place text";

    public string StatusHint =>
        "Click where the text note goes; edit its content in the properties panel. Esc cancels.";

    public void OnMouseDown(IToolContext ctx, Point2D atMm, bool shift)
    {
        var document = ctx.Document;
        var at = atMm.SnappedTo(document.Project.Settings.BaseGridMm);
        var cmd = new AddTextCommand(document.CurrentPage.Id, at, DefaultText,
            TextElementPropertySection.PresetHeightsMm[0]);
        document.Stack.Execute(cmd);
        document.SetSelection(new[] { cmd.ElementId });

        // After the return, which shows the pointer's hint, so this message is the one left.
        ctx.ReturnToPointer();
        ctx.SetStatus($"Text placed — edit \"{DefaultText}\" in the properties panel.");
    }

    public void OnMouseMove(IToolContext ctx, Point2D atMm)
    {
    }

    public void OnMouseUp(IToolContext ctx, Point2D atMm)
    {
    }

    public void Cancel(IToolContext ctx)
    {
    }
}
