using System.Windows;
using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Rendering;
using Torlalia.Rendering.ElementRenderers;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>What kind of part of a symbol draft a <see cref="DraftItem"/> names.</summary>
public enum DraftItemKind
{
    /// <summary>One graphic primitive, by index.</summary>
    Graphic,

    /// <summary>One pin, by index.</summary>
    Pin,

    /// <summary>One text slot, by index.</summary>
    Slot,
}
