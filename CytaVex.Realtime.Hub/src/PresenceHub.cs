using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.SignalR;

namespace CytaVex.Realtime.Hub;

/// <summary>
/// The company rooms. A client connects with its company in the query string
/// (<c>?companyId=</c>), announces who it is, declares the screen it views and publishes its
/// saved changes; the room of its company receives the roster and the changes.
/// </summary>
public sealed class PresenceHub : Microsoft.AspNetCore.SignalR.Hub
{
    private readonly PresenceRegistry _registry;

    public PresenceHub(PresenceRegistry registry) => _registry = registry;

    public async Task Announce(AnnounceRequest request)
    {
        Validate(request);
        if (!Guid.TryParse(Context.GetHttpContext()?.Request.Query["companyId"], out var companyId))
            throw new HubException("companyId missing");

        _registry.Announce(Context.ConnectionId, companyId, request.UserId, request.UserName);
        await Groups.AddToGroupAsync(Context.ConnectionId, Room(companyId));
        await SendRosterAsync(companyId);
    }

    public async Task Viewing(ViewingRequest request)
    {
        Validate(request);
        _registry.Viewing(Context.ConnectionId, request.Screen);
        if (_registry.CompanyOf(Context.ConnectionId) is { } companyId)
            await SendRosterAsync(companyId);
    }

    /// <summary>Relays the changes to the other connections of the publisher's company only.</summary>
    public async Task Publish(IReadOnlyList<EntityChange> changes)
    {
        if (_registry.CompanyOf(Context.ConnectionId) is { } companyId && changes is { Count: > 0 })
            await Clients.OthersInGroup(Room(companyId)).SendAsync(RealtimeContract.EntityChanged, changes);
    }

    public override async Task OnDisconnectedAsync(Exception exception)
    {
        if (_registry.Remove(Context.ConnectionId) is { } companyId)
            await SendRosterAsync(companyId);
        await base.OnDisconnectedAsync(exception);
    }

    private Task SendRosterAsync(Guid companyId) =>
        Clients.Group(Room(companyId)).SendAsync(RealtimeContract.PresenceChanged, _registry.RosterOf(companyId));

    private static string Room(Guid companyId) => companyId.ToString("N");

    private static void Validate(object request)
    {
        if (request is null || !Validator.TryValidateObject(request, new ValidationContext(request), null, true))
            throw new HubException("invalid request");
    }
}
