namespace CytaVex.Print.Documents;

/// <summary>
/// Un point d'une réunion de chantier : sujet abordé ou décision.
/// </summary>
public sealed record MeetingPoint(string Text, bool IsDecision);
