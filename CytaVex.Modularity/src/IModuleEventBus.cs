using System;

namespace CytaVex.Modularity;

/// <summary>
/// Modul-übergreifendes Ereignismuster nach Praxisvorbild
/// docs/Rahmenarchitektur/Programmgeruest.md §10.1 (AppEvents, MediatR INotification) — für Beobachter,
/// die den Modul-Backend-Vertrag (<c>:contract</c>, nur <i>Request</i>-Fassaden) nicht mit einem
/// Ereignis-Typen belasten dürfen: kein angefordertes Ergebnis, 0..N Handler, losgelöst vom Produzenten
/// (Produzent weiß nichts von der Benachrichtigung — Handler rechnen selbst nach).
/// </summary>
public interface IModuleEventBus
{
    /// <summary>Veröffentlicht ein Ereignis an alle Handler dieses Typs (kein Handler = No-op).</summary>
    void Publish<TEvent>(TEvent evt);

    /// <summary>
    /// Abonniert Ereignisse dieses Typs; das Dispose des Rückgabewerts meldet den Handler wieder ab.
    /// Aufruf aus dem UI-Thread empfohlen (privates Abo-Set ohne vorsorgliches Locking).
    /// </summary>
    IDisposable Subscribe<TEvent>(Action<TEvent> handler);
}
