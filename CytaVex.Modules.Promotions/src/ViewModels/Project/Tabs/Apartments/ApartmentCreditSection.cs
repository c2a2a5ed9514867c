/*
 * Loads the credit file linked to one apartment and exposes whether one exists, a localized
 * summary, and a command to open it. LoadAsync asks the credit file service for files filtered by
 * apartment id. It picks an open file first, otherwise the newest by creation time, and stores
 * that file's id in _fileId. OpenFileCommand reads _fileId, so it does nothing until a load has
 * found a file. After opening the file it runs LoadAsync again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Financing;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;

/// <summary>
/// Synthèse du dossier de crédit attaché à un lot, affichée en lecture seule.
/// Le dossier est retrouvé par <c>ApartmentId</c>. Ouverture en un clic du dossier.
/// </summary>
public sealed class ApartmentCreditSection : ReactiveObject
{
    private readonly Guid _apartmentId;
    /// <summary>
    /// Set only by a LoadAsync call that finds a file; while it is still Guid.Empty the open
    /// command does nothing.
    /// </summary>
    private Guid _fileId;

    public ApartmentCreditSection(Guid apartmentId)
    {
        _apartmentId = apartmentId;
        OpenFileCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            // Nothing opens when no file has been found yet or the entity UI refuses the
            // "creditfile" kind.
            if (_fileId == Guid.Empty || !entityUi.CanOpen("creditfile"))
            {
                return;
            }

            await entityUi.OpenDetailAsync(new EntityRef("creditfile", _fileId), null);
            // Reloading after the detail view returns lets the summary show changes made there.
            await LoadAsync();
        });
    }

    [Reactive] public bool HasCreditFile { get; set; }
    [Reactive] public string SummaryText { get; set; } = string.Empty;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenFileCommand { get; }

    public async Task LoadAsync()
    {
        try
        {
            var files = await ApplicationServiceProvider.ResolveService<ICreditFileService>()
                .GetFilesAsync(new CreditFileFilterDto { ApartmentId = _apartmentId });

            // Dossier ouvert en priorité ; à défaut, le plus récent.
            var file = files.FirstOrDefault(f => f.IsOpen)
                       ?? files.OrderByDescending(f => f.CreationTime).FirstOrDefault();
            if (file is null)
            {
                HasCreditFile = false;
                return;
            }

            _fileId = file.Id;
            HasCreditFile = true;
            // The bank name fills the first placeholder and the status text the second; a status
            // named X is looked up under the key "CreditFileX".
            SummaryText = string.Format(LanguageLocalizer.Instance["ApartmentCreditSummaryFormat"],
                file.BankName,
                LanguageLocalizer.Instance[$"CreditFile{file.Status}"]);
        }
        catch (Exception ex)
        {
            // A failure is logged with the apartment id and hides the section instead of
            // propagating.
            AppLog.Error(ex, "Section crédit du lot {ApartmentId}", _apartmentId);
            HasCreditFile = false;
        }
    }
}
