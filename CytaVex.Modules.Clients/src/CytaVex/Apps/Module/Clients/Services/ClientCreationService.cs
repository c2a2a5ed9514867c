using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modularity;
using CytaVex.Users;

namespace CytaVex.Apps.Module.Clients.Services;

/// <summary>
/// Creates a new client and publishes the cross-module 
/// <see cref="ClientCreatedEvent"/>.
/// </summary>
public static class ClientCreationService
{
    /// <summary>
    /// Attempts to create a client, returning the created DTO or <c>null</c> on failure.
    /// </summary>
    public static async Task<GetClientDto?> TryCreateAsync(NewClientRequest request)
    {
        try
        {
            // A missing birth date stays null. Otherwise only the date part is kept.
            var dto = new CreateClientDto
            {
                FirstName = request.FirstName,
                LastName = request.LastName,
                Phone = request.PhoneNumber,
                BirthDate = request.DateOfBirth is { } dob
                    ? DateOnly.FromDateTime(dob)
                    : null,
                Country = request.Country,
                City = request.City
            };

            // New service instances are created for this call only.
            var clientService = ApplicationServiceProvider.CreatePerCallService<IClientAppService>();
            var userService = ApplicationServiceProvider.CreatePerCallService<IUserAppService>();

            var result = await clientService.CreateAsync(dto);
            userService.SaveAuditLogs("Create Client", "Client.Client.Service");

            // Tell every interested module a client was added.
            ApplicationServiceProvider.ResolveService<IModuleEventBus>().Publish(
                new ClientCreatedEvent(result.Id, $"{result.FirstName} {result.LastName}"));
            return result;
        }
        catch (Exception ex)
        {
            // Failures from any step end up here and yield null. That includes the audit log and
            // the event publish, which run after the client was already stored.
            AppLog.Error(ex, "Failed to create client {FirstName} {LastName}",
                request.FirstName, request.LastName);
            return null;
        }
    }
}
