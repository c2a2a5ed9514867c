using System;

namespace CytaVex.Modules.Sav.ViewModels;

/// <summary>Input contract for the clearance-report panel: the project to preselect, if any.</summary>
public sealed record ClearanceReportContext(Guid? ProjectId);
