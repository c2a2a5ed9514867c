/*
 * Fetches a project's stacking plan, opens it for printing, or renders a plan the caller supplies
 * into a document.
 */
using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Projects;

public interface IStackingPlanService
{
    Task<StackingPlanDto> GetAsync(Guid projectId);
    Task OpenPrintAsync(Guid projectId);
    Task<DocumentResult> BuildDocumentAsync(StackingPlanDto plan);
}
