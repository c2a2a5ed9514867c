namespace CytaVex.Apps.Module.Clients.ViewModels;

using Crm.Dtos;

/// <summary>
/// What an email has to be addressed with: a place to send it, and the fields a
/// template is filled in with.
/// </summary>
/// <param name="ToAddress">Who receives it. Empty until somebody types it — a
/// template can be filled in and checked before it has an address.</param>
/// <param name="ToName">How the recipient is greeted; empty where the party has none.</param>
/// <param name="Data">Fill-in values, by field name — contact.* and property.* both.
/// Built by the caller, which is the only thing that knows its own record and has to
/// format it the same way its own form shows it.</param>
/// <param name="Party">Who, when the party is a person the app knows — kept apart from
/// ToAddress so a template that emails more than one of them addresses each of them.</param>
public sealed record SendEmailContext(
    string ToAddress,
    string? ToName,
    IReadOnlyDictionary<string, string> Data,
    PartyRef? Party = null);
