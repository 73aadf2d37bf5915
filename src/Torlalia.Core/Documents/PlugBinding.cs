/*
 * Binds a pin number to a plug identified by PlugId.
 */
namespace Torlalia.Core.Documents;


public sealed record PlugBinding(PlugId PlugId, int Pin);
