using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine;

namespace Torlalia.App.Editing.Clipboard;

public sealed class SymbolInstanceCopier : IElementCopier
{
	public Type ElementType => typeof(SymbolInstance);

	public IClipboardItem Capture(ElementBase element, PageContext ctx)
	{
		var symbol = (SymbolInstance)element;
		return new SymbolInstanceItem(
			symbol.Id,
			symbol.SymbolDefId,
			ctx.Project.EmbeddedSymbols.GetValueOrDefault(symbol.SymbolDefId),
			symbol.Placement,
			symbol.DeviceId,
			symbol.FunctionSlotId,
			new Dictionary<string, string>(symbol.AttributeOverrides));
	}
}

/// <summary>
/// A symbol, carried with the definition the target project may not have — embedded if that project has
/// no definition of it, left alone when it already does, so copying gear between two pages of one
/// project never embeds it twice.
/// </summary>
public sealed record SymbolInstanceItem(
	ElementId SourceId,
	SymbolDefId SymbolDefId,
	SymbolDefinition? Definition,
	Placement Placement,
	DeviceId? DeviceId,
	string? FunctionSlotId,
	IReadOnlyDictionary<string, string> AttributeOverrides) : IClipboardItem
{
	public int PasteOrder => 0;

	DeviceId? IClipboardItem.LinkedDeviceId => DeviceId;

	public ElementId Paste(PasteContext ctx)
	{
		// The definition is embedded only when the target lacks it, and before the instance is
		// placed so the instance can resolve it.
		if (Definition is { } definition && !ctx.Project.EmbeddedSymbols.ContainsKey(definition.Id))
		{
			ctx.Stack.Execute(new EmbedSymbolCommand(definition));
		}

		// Only the position is offset; the rest of the placement is kept as copied.
		var add = new AddSymbolCommand(ctx.TargetPageId, SymbolDefId,
			Placement.MovedTo(ctx.Offset(Placement.At)), "Paste symbol");
		ctx.Stack.Execute(add);
		// Linked to the device the paste maps to: the new one when devices are detached, the same one otherwise.
		if (ctx.MapDevice(DeviceId) is { } deviceId)
		{
			// The element id is read after Execute, once the add command has created the instance.
			ctx.Stack.Execute(new AssignInstanceToDeviceCommand(add.ElementId, deviceId, FunctionSlotId));
		}

		// In ordinal order of the attribute names, so the commands run in the same order whatever order
		// the overrides were captured in.
		foreach (var (name, value) in AttributeOverrides.OrderBy(p => p.Key, StringComparer.Ordinal))
		{
			ctx.Stack.Execute(new SetInstanceAttributeCommand(add.ElementId, name, value));
		}

		return add.ElementId;
	}
}
