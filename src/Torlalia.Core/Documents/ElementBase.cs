/*
 * Abstract base giving every element an Id; subclassable only within this assembly.
 */
namespace Torlalia.Core.Documents;


public abstract class ElementBase
{
    public ElementId Id { get; }
    private protected ElementBase(ElementId id) => Id = id;
}
