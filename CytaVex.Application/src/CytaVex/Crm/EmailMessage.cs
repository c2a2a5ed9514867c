using System.Collections.Generic;

namespace CytaVex.Crm;

/// <summary>
/// Simple value object for an email.
/// </summary>
public sealed record EmailMessage(
    string To,
    string ToName,
    string Subject,
    string Body,
    IReadOnlyList<string>? AttachmentPaths = null);
