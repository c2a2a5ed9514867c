using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>The subject whose activity thread is shown.</summary>
public sealed record SubjectActivityContext(ActivitySubjectType SubjectType, Guid SubjectId);
