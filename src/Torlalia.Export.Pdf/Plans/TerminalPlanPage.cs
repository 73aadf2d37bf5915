namespace Torlalia.Export.Pdf.Plans;

/// <summary>
/// One page of one strip, as the plan emits it: which blocks it carries and which furniture it owes.
/// </summary>
/// <param name="FirstBlockIndex">The first block shown, as an index into the strip's dealt blocks.</param>
/// <param name="BlockCount">How many blocks the page prints.</param>
/// <param name="Continued">Whether the page is a continuation, so it states <c>(continued)</c>.</param>
/// <param name="ShowNotes">Whether the page carries the dangling-terminal note block.</param>
internal readonly record struct TerminalPlanPage(int FirstBlockIndex, int BlockCount, bool Continued,
    bool ShowNotes);
