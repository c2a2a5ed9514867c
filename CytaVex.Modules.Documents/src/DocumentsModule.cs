using System.Collections.Generic;
using CytaVex.Modularity;
using CytaVex.Modules.Documents.ViewModels;

namespace CytaVex.Modules.Documents;

/// <summary>
/// Module Documents — la bibliothèque des documents de la société et le registre des garanties.
/// Its services (storage alerts for the bell, AI classification and search) are registered by the
/// module conventions.
/// </summary>
public class DocumentsModule : FeatureModuleBase
{
    /// <inheritdoc />
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        yield return new MenuContribution
        {
            PageViewModelType = typeof(DocumentsViewModel),
            RequiredPermission = "Permissions.Documents.Documents.View",
            Text = "Documents",
            IconResourceKey = "DocumentFileIcon",
            Order = 80,
            Category = "Documents"
        };
        yield return new MenuContribution
        {
            PageViewModelType = typeof(WarrantiesViewModel),
            RequiredPermission = "Permissions.Documents.Warranties.View",
            Text = "Warranties",
            IconResourceKey = "DocumentFileIcon",
            Order = 81,
            Category = "Documents"
        };
    }
}
