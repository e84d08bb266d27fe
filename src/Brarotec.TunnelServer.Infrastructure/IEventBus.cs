/*
 * Publishes one event of any type T under a caller-supplied routing key.
 */
namespace Brarotec.TunnelServer.Infrastructure.Contracts;

public interface IEventBus
{
    System.Threading.Tasks.Task PublishAsync<T>(
        T @event,
        string routingKey,
        System.Threading.CancellationToken cancellationToken);
}
