/*
 * Pairs a synchronous check on a subject with an asynchronous compose returning a bool.
 */
namespace CytaVex.Modularity;

public interface IInteractionComposer
{
    bool CanCompose(EntityRef subject);

    Task<bool> ComposeAsync(EntityRef subject);
}
