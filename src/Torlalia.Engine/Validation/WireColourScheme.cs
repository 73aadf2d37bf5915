/*
 * Two wire colour schemes, Harmonised and Legacy, used by validation.
 */
namespace Torlalia.Engine.Validation;

public enum WireColourScheme
{
    Harmonised,
    Legacy
}
