/*
 * Two page orientations: portrait is taller than wide, landscape is wider.
 */
namespace Torlalia.Core.Documents;

public enum PageOrientation
{
    Portrait,
    Landscape,
}
