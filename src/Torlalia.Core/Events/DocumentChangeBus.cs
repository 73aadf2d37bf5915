/*
 * Delivers published changes synchronously to Changed subscribers; does nothing without
 * subscribers.
 */
namespace Torlalia.Core.Events;

public sealed class DocumentChangeBus
{
    public event Action<DocumentChange>? Changed;
    public void Publish(DocumentChange change) => Changed?.Invoke(change);
}
