using System.Windows;
using Torlalia.App.Documents;
using Torlalia.Core.Commands;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.HitTesting;

namespace Torlalia.App.Views;

/// <summary>
/// Builds one kind of element's property editor inside the properties panel — the seam the panel's
/// dispatch reaches through, as <c>IElementRenderer</c> is for paint and
/// <c>IElementCopier</c> is for the clipboard.
/// </summary>
public interface IPropertySection
{
    /// <summary>
    /// The one element type this section edits — the panel's routing key.
    /// </summary>
    Type ElementType { get; }

    /// <summary>Builds a fresh control tree bound to <paramref name="element"/>.</summary>
    UIElement Build(ElementBase element, PropertyEditContext ctx);
}
