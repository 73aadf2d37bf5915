namespace Torlalia.App.Views.SymbolEditor;

/// <summary>What a click can reach in the editor: an item's kind and its index in the draft.</summary>
public readonly record struct DraftItem(DraftItemKind Kind, int Index);
