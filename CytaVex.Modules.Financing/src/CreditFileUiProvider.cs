#nullable enable

using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Modularity;
using CytaVex.Modules.Financing.ViewModels;

namespace CytaVex.Modules.Financing
{
    /// <summary>
    ///     Point de contact UI du module Financement pour les dossiers de crédit
    ///     (type d'entité <c>creditfile</c>). Permet au kernel d'ouvrir le détail
    ///     d'un dossier de crédit sans écran hôte.
    /// </summary>
    public class CreditFileUiProvider : IEntityUiProvider
    {
        public const string CreditFile = "creditfile";

        public IReadOnlyCollection<string> EntityTypes { get; } =
        [
            CreditFile
        ];

        public string JournalEntityNameOf(string entityType)
        {
            // Ignores entityType: EntityTypes lists only CreditFile, so every type this provider
            // handles maps to this one journal name.
            return "CreditFile";
        }

        public async Task<object?> OpenDetailAsync(EntityRef entity, object? context = null)
        {
            // The entity id reaches the detail view model only through CreditFileDetailContext;
            // the cast throws if the factory returns another type.
            var viewModel =
                (CreditFileDetailViewModel)ApplicationServiceProvider.CreateInstance(
                    typeof(CreditFileDetailViewModel),
                    new CreditFileDetailContext(entity.Id));
            return await SlidingContentService.Instance.OpenSlidingContentAsync<CreditFileDetailViewModel>(
                viewModel, false, false, true, true);
        }
    }
}
