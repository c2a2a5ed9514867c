/*
 * Drives the settings tab that edits CRM email templates. It loads the template list through
 * IEmailTemplateAppService and copies the selected template into editable name, subject and body
 * fields. It re-renders a preview with EmailTemplateRenderer and fixed sample values whenever the
 * subject or body changes. Saves and deletes reload the whole list, which reselects its first
 * entry, then report a localized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.EmailTemplates;

/// <summary>
/// Onglet Paramètres → Modèles d'e-mail : éditeur du moteur de templates (CRM) —
/// <see cref="IEmailTemplateAppService"/>, avec aperçu en direct.
/// </summary>
public class EmailTemplatesTabViewModel : LazyLoadedViewModelBase
{
    private readonly IEmailTemplateAppService _templates;

    /// <summary>Données fictives injectées dans l'aperçu en direct pour rendre les variables visibles.</summary>
    private static readonly Dictionary<string, string> SampleData = new()
    {
        ["client.nom"] = "Benali",
        ["client.prenom"] = "Karim",
        ["client.email"] = "k.benali@client.example",
        ["client.telephone"] = "0600 00 00 00",
        ["bien.reference"] = "A201",
        ["bien.projet"] = "Résidence Les Oliviers",
        ["societe.nom"] = "OBROREL",
        ["societe.adresse"] = "1 rue de l'Exemple, Alger",
        ["societe.telephone"] = "021 00 00 00",
        ["montant"] = "1 322 685,00 DA",
        ["echeance"] = "10/09/2026",
        ["date"] = DateTime.Today.ToString("dd/MM/yyyy")
    };

    /// <summary>
    /// Every string property starts empty rather than null. WhenAnyValue emits the current values
    /// as soon as it is subscribed, so the preview is first rendered from empty text, and
    /// LoadEditor runs once with no selection and returns at once.
    /// </summary>
    public EmailTemplatesTabViewModel(IEmailTemplateAppService templates)
    {
        _templates = templates;
        EditName = string.Empty;
        EditSubject = string.Empty;
        EditBody = string.Empty;
        PreviewSubject = string.Empty;
        PreviewBody = string.Empty;
        UnresolvedText = string.Empty;
        // Wraps each known variable name in braces and joins them with two spaces; for example,
        // names client.nom and montant give "{client.nom}  {montant}".
        VariablesHelp = string.Join("  ", EmailTemplateRenderer.KnownVariables.Select(v => "{" + v + "}"));
        Message = string.Empty;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        NewCommand = ReactiveCommand.Create(StartNew);
        DeleteCommand = ReactiveCommand.CreateFromTask(DeleteAsync);

        // L'aperçu se rafraîchit à chaque frappe dans l'éditeur (sujet ou corps).
        this.WhenAnyValue(x => x.EditSubject, x => x.EditBody)
            .Subscribe(_ => RefreshPreview());
        // Changer de modèle sélectionné recharge l'éditeur depuis le catalogue.
        this.WhenAnyValue(x => x.Selected).Subscribe(_ => LoadEditor());

        BeginLoading();
    }

    protected override async Task OnLoadAsync() => await ReloadAsync();

    [Reactive] public List<EmailTemplateDto> Templates { get; set; } = [];
    [Reactive] public EmailTemplateDto? Selected { get; set; }
    [Reactive] public string EditName { get; set; }
    [Reactive] public string EditSubject { get; set; }
    [Reactive] public string EditBody { get; set; }
    [Reactive] public string PreviewSubject { get; set; }
    [Reactive] public string PreviewBody { get; set; }
    [Reactive] public string UnresolvedText { get; set; }
    /// <summary>
    /// Derived from UnresolvedText, so it raises no change notice itself; RefreshPreview raises it
    /// after every render.
    /// </summary>
    public bool HasUnresolved => !string.IsNullOrEmpty(UnresolvedText);
    /// <summary>
    /// Deletion is offered only for a non-system template with a non-empty Id; being derived from
    /// Selected, RaiseState re-announces it whenever the selection changes.
    /// </summary>
    public bool CanDelete => Selected is { IsSystem: false } && Selected.Id != Guid.Empty;
    /// <summary>{variables} connues, pour le placeholder de l'éditeur.</summary>
    public string VariablesHelp { get; }

    [Reactive] public string Message { get; set; } = string.Empty;
    [Reactive] public bool IsMessageAnError { get; set; }
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    public string MessageBrushKey => IsMessageAnError ? "RedBrush" : "GreenBrush";

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> NewCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    private async Task ReloadAsync()
    {
        // Selecting the first item triggers LoadEditor through the Selected subscription; with an
        // empty list Selected becomes null and the editor keeps its previous text.
        Templates = await _templates.GetAllAsync();
        Selected = Templates.FirstOrDefault();
        Loaded();
    }

    /// <summary>Réinitialise l'éditeur pour créer un nouveau modèle (rien de sélectionné dans la liste).</summary>
    private void StartNew()
    {
        // Clearing Selected makes LoadEditor return early, so the fields are emptied here; with no
        // selection, SaveAsync sends Guid.Empty as the Id.
        Selected = null;
        EditName = string.Empty;
        EditSubject = string.Empty;
        EditBody = string.Empty;
        RaiseState();
    }

    private void LoadEditor()
    {
        if (Selected is null)
        {
            return;
        }
        // Each subject or body assignment already re-renders the preview through the constructor
        // subscription; RaiseState renders once more after all three fields are set.
        EditName = Selected.Name;
        EditSubject = Selected.Subject;
        EditBody = Selected.Body;
        RaiseState();
    }

    private void RefreshPreview()
    {
        // SampleData is static, so its date entry holds the day the class was first used, not the
        // day of this render.
        var rendered = EmailTemplateRenderer.Render(EditSubject, EditBody, SampleData);
        PreviewSubject = rendered.Subject;
        PreviewBody = rendered.Body;
        // For unresolved names x and y, the localized EmailTemplateUnresolved format receives
        // "{x}, {y}"; with none the text is emptied, so HasUnresolved turns false.
        UnresolvedText = rendered.HasUnresolved
            ? string.Format(LanguageLocalizer.Instance["EmailTemplateUnresolved"],
                string.Join(", ", rendered.Unresolved.Select(v => "{" + v + "}")))
            : string.Empty;
        this.RaisePropertyChanged(nameof(HasUnresolved));
    }

    private async Task SaveAsync()
    {
        try
        {
            // After the reload, the first template of the list is selected, not necessarily the
            // one just saved.
            await _templates.SaveAsync(new EmailTemplateDto
            {
                Id = Selected?.Id ?? Guid.Empty,
                Name = EditName,
                Subject = EditSubject,
                Body = EditBody
            });
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["Saved"], isError: false);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Enregistrement d'un modèle d'e-mail");
            // The exception message is used as a localization key, whatever the exception type.
            Report(LanguageLocalizer.Instance[ex.Message], isError: true);
        }
    }

    private async Task DeleteAsync()
    {
        if (Selected is null)
        {
            return;
        }
        try
        {
            var confirmed = await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["DeleteEmailTemplateConfirmFormat"], Selected.Name),
                () => _templates.DeleteAsync(Selected.Id));
            if (!confirmed)
            {
                return;
            }
            await ReloadAsync();
            Report(LanguageLocalizer.Instance["Deleted"], isError: false);
        }
        catch (Exception ex)
        {
            Report(LanguageLocalizer.Instance[ex.Message], isError: true);
        }
    }

    /// <summary>
    /// CanDelete depends on Selected, and the preview is rendered again so it reflects the final
    /// field values.
    /// </summary>
    private void RaiseState()
    {
        this.RaisePropertyChanged(nameof(CanDelete));
        RefreshPreview();
    }

    private void Report(string message, bool isError)
    {
        Message = message;
        IsMessageAnError = isError;
        this.RaisePropertyChanged(nameof(HasMessage));
        this.RaisePropertyChanged(nameof(MessageBrushKey));
    }
}
