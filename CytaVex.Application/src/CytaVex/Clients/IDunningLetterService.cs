using System;
using System.Threading.Tasks;

namespace CytaVex.Clients;

/// <summary>What is overdue, and the letter asking for it.</summary>
public interface IDunningLetterService
{
    /// <summary>
    /// Subject and body come from the caller, so the letter's text is chosen at the point of
    /// sending.
    /// </summary>
    Task OpenAsync(Guid clientId, string subject, string body);

    Task<CytaVex.Print.Documents.DocumentResult> BuildAsync(Guid clientId, string subject, string body);
}
