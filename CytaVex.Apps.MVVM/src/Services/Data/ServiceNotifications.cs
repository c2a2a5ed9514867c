/*
 * Shared singleton of change events: each raising method invokes its event with the singleton as
 * sender, and does nothing while no handler is attached; only the busy event carries a value, a
 * bool that defaults to true.
 */
using System;
using System.Threading.Tasks;

namespace CytaVex.Apps.MVVM.Services.Data;

public class ServiceNotifications
{
    public static ServiceNotifications Instance { get; } = new ServiceNotifications();

    public event EventHandler? ClientsListUpdateEvent;

    public void RaiseClientsListUpdate()
    {
        ClientsListUpdateEvent?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? ProjectsListUpdateEvent;

    public void RaiseProjectsListUpdate()
    {
        ProjectsListUpdateEvent?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler? SuppliersListUpdateEvent;

    public void RaiseSuppliersListUpdate()
    {
        SuppliersListUpdateEvent?.Invoke(this, EventArgs.Empty);
    }
        
    public event EventHandler<bool>? IsBusyWithTaskEvent;

    public void RaiseIsBusyWithTask(bool isDoingTask = true)
    {
        // Parallel.Invoke returns only after the handlers have run, so the caller waits as it
        // would with a direct call.
        Parallel.Invoke(() =>
        {
            IsBusyWithTaskEvent?.Invoke(this, isDoingTask);
        });
    }

    public event EventHandler? UserDataUpdatedEvent;

    /// <summary>
    /// The signed-in user's own data changed (name, picture, language): the shell reloads it.
    /// </summary>
    public void UserDataUpdated()
    {
        UserDataUpdatedEvent?.Invoke(this, EventArgs.Empty);
    }
}
