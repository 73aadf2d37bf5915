namespace Torlalia.Rendering.Sheet;

using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;

/// <summary>
/// A cell of a title-block row: its width, its caption, and how to take its value from
/// the document.
/// </summary>
public sealed record TitleBlockCell(
    double WidthMm,
    string Caption,
    Func<Page, ProjectMetadata, string> Value);

/// <summary>
/// One horizontal band of the title block. The cells take the band's full height.
/// </summary>
public sealed record TitleBlockRow(IReadOnlyList<TitleBlockCell> Cells);

/// <summary>
/// A vertical rule of the title block interior, at an offset from the block's left
/// edge, spanning bands <c>FirstRowIndex</c>..<c>LastRowIndex</c>.
/// </summary>
public sealed record TitleBlockDivider(double OffsetMm, int FirstRowIndex, int LastRowIndex);
