/*
 * Edits a ClientsLocal in place for both creation and editing; a passed client means editing. The
 * constructor builds the three small editors once and wires the commands that open them.
 * OnLoadAsync copies the birth date and loads groups, professions and tags in that order. The
 * Close methods hide an editor and reload its list only when the editor saved. Deletions wait for
 * a confirmation through ShowDialogDelete, which the view answers with DoShowDeleteDialogAsync.
 * SaveAsync copies the on-screen choices back into Client, validates it, stores it, and closes the
 * sliding page with itself as result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modularity;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Clients.ViewModels;

/// <summary>
/// The full client form (page "AddClient" or "EditClient"): identity, contact, address, group,
/// profession and tags. Groups, professions and tags are kept in place through their small
/// editors, whose close calls come back here.
/// </summary>
public class AddClientViewModel : LazyLoadedViewModelBase
{
    private readonly IClientAppService _clientAppService;
    private readonly IGroupAppService _groupAppService;
    private readonly IProfessionAppService _professionAppService;
    private readonly ITagAppService _tagAppService;
    private readonly IUserAppService _userAppService;

    public AddClientViewModel(IClientAppService clientAppService,
                              IGroupAppService groupAppService,
                              IProfessionAppService professionAppService,
                              ITagAppService tagAppService,
                              IUserAppService userAppService,
                              ClientsLocal? client = null)
    {
        _clientAppService = clientAppService;
        _groupAppService = groupAppService;
        _professionAppService = professionAppService;
        _tagAppService = tagAppService;
        _userAppService = userAppService;

        // A form without a client is a creation: the country starts from the default.
        Client = client ?? new ClientsLocal { Country = CytaVex.Geography.Atlas.DefaultCountry.NameFr };
        // Fixed at construction: a passed client is updated on save, a new one is created.
        IsEdit = client is not null;

        // The editors are reused for every add or edit; the open commands load or reset their
        // state before showing them.
        AddEditContactGroupVm = new AddEditContactGroupViewModel(groupAppService, this);
        AddEditProfessionVm = new AddEditProfessionViewModel(professionAppService, this);
        AddEditTagVm = new AddEditTagViewModel(tagAppService, this);

        OpenEditContactGroupViewCommand = ReactiveCommand.Create<ContactGroupModel>(group =>
        {
            AddEditContactGroupVm.IsEdit = true;
            AddEditContactGroupVm.ContactGroup = group;
            IsOpenAddEditContactGroupView = true;
        });
        OpenEditProfessionsViewCommand = ReactiveCommand.Create<ProfessionModel>(profession =>
        {
            AddEditProfessionVm.IsEdit = true;
            AddEditProfessionVm.Profession = profession;
            IsOpenAddEditProfessionView = true;
        });
        OpenEditTagViewCommand = ReactiveCommand.Create<TagModel>(tag =>
        {
            AddEditTagVm.IsEdit = true;
            AddEditTagVm.Tag = tag;
            IsOpenAddEditTagView = true;
        });

        // The delete work is handed to the confirmation, so nothing is removed unless that
        // confirmation runs it.
        DeleteClientGroupCommand = ReactiveCommand.CreateFromTask<ContactGroupModel>(group =>
            ConfirmDeleteAsync(async () =>
            {
                await _groupAppService.DeleteAsync(group.Dto.Id);
                // The selection is cleared before removal, so a deleted group is not left selected
                // or saved on the client.
                if (SelectedGroup == group) SelectedGroup = null;
                Groups.Remove(group);
            }));
        DeleteProfessionCommand = ReactiveCommand.CreateFromTask<ProfessionModel>(profession =>
            ConfirmDeleteAsync(async () =>
            {
                await _professionAppService.DeleteAsync(profession.Dto.Id);
                if (SelectedProfession == profession) SelectedProfession = null;
                Professions.Remove(profession);
            }));
        DeleteTagCommand = ReactiveCommand.CreateFromTask<TagModel>(tag =>
            ConfirmDeleteAsync(async () =>
            {
                await _tagAppService.DeleteAsync(tag.Dto.Id);
                Tags.Remove(tag);
                // The count is refreshed because the removed tag may have been ticked.
                await TagsSelectionCountChanged();
            }));

        // Loading starts only after the editors and commands above exist.
        BeginLoading();
    }

    /// <summary>"AddClient" or "EditClient": the title key of the page.</summary>
    [Reactive] public string? PageName { get; set; }
    public bool IsEdit { get; }
    public ClientsLocal Client { get; }

    /// <summary>Birth date as the date picker holds it.</summary>
    [Reactive] public DateTime? BirthDate { get; set; }

    [Reactive] public string? Error { get; set; } = string.Empty;

    [Reactive] public ObservableCollection<ContactGroupModel> Groups { get; set; } = [];
    [Reactive] public ContactGroupModel? SelectedGroup { get; set; }
    [Reactive] public ObservableCollection<ProfessionModel> Professions { get; set; } = [];
    [Reactive] public ProfessionModel? SelectedProfession { get; set; }
    [Reactive] public ObservableCollection<TagModel> Tags { get; set; } = [];
    [Reactive] public int SelectedTagsCount { get; set; }

    [Reactive] public bool IsOpenAddEditContactGroupView { get; set; }
    [Reactive] public bool IsOpenAddEditProfessionView { get; set; }
    [Reactive] public bool IsOpenAddEditTagView { get; set; }
    public AddEditContactGroupViewModel AddEditContactGroupVm { get; }
    public AddEditProfessionViewModel AddEditProfessionVm { get; }
    public AddEditTagViewModel AddEditTagVm { get; }

    public ReactiveCommand<ContactGroupModel, Unit> OpenEditContactGroupViewCommand { get; }
    public ReactiveCommand<ProfessionModel, Unit> OpenEditProfessionsViewCommand { get; }
    public ReactiveCommand<TagModel, Unit> OpenEditTagViewCommand { get; }
    public ReactiveCommand<ContactGroupModel, Unit> DeleteClientGroupCommand { get; }
    public ReactiveCommand<ProfessionModel, Unit> DeleteProfessionCommand { get; }
    public ReactiveCommand<TagModel, Unit> DeleteTagCommand { get; }

    /// <summary>
    /// Expression-bodied, so every read of this property builds a new command.
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenAddContactGroupViewCommand => ReactiveCommand.Create(() =>
    {
        AddEditContactGroupVm.IsEdit = false;
        // A fresh model and a cleared name keep a previous edit from showing in the add form.
        AddEditContactGroupVm.ContactGroup = new ContactGroupModel();
        AddEditContactGroupVm.Name = null;
        IsOpenAddEditContactGroupView = true;
    });

    public ReactiveCommand<Unit, Unit> OpenAddProfessionViewCommand => ReactiveCommand.Create(() =>
    {
        AddEditProfessionVm.IsEdit = false;
        AddEditProfessionVm.Profession = new ProfessionModel();
        AddEditProfessionVm.Name = null;
        IsOpenAddEditProfessionView = true;
    });

    public ReactiveCommand<Unit, Unit> OpenAddTagViewCommand => ReactiveCommand.Create(() =>
    {
        AddEditTagVm.IsEdit = false;
        AddEditTagVm.Tag = new TagModel();
        AddEditTagVm.Name = null;
        IsOpenAddEditTagView = true;
    });

    /// <summary>
    /// The view must register a handler for this interaction; DoShowDeleteDialogAsync matches its
    /// signature.
    /// </summary>
    public Interaction<ConfirmationViewModel, ConfirmationViewModel?> ShowDialogDelete { get; } = new();

    /// <summary>
    /// The bool from SaveAsync is dropped here; success shows as the page closing, failure as
    /// Error.
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand => ReactiveCommand.CreateFromTask(async () => { await SaveAsync(); });
    public ReactiveCommand<Unit, Unit> ClosePageCommand => ReactiveCommand.Create(ClosePage);

    protected override async Task OnLoadAsync()
    {
        // The stored date becomes a DateTime at midnight for the picker.
        BirthDate = Client.BirthDate?.ToDateTime(TimeOnly.MinValue);
        await ReloadGroupsAsync();
        await ReloadProfessionsAsync();
        await ReloadTagsAsync();
    }

    private async Task ReloadGroupsAsync()
    {
        var groups = await _groupAppService.GetAllGroupDto();
        // The list and its models are replaced, so old model references no longer match. That is
        // why the selection below is looked up again by id.
        Groups = new ObservableCollection<ContactGroupModel>(groups.Select(g => new ContactGroupModel { Name = g.Name, Dto = g }));
        // The on-screen choice wins over the stored one. If the user picked B and then edited A, B
        // stays selected after the reload. A group that no longer exists leaves the selection
        // null.
        var selectedId = SelectedGroup?.Dto?.Id ?? Client.GroupId;
        SelectedGroup = Groups.FirstOrDefault(g => g.Dto.Id == selectedId);
    }

    private async Task ReloadProfessionsAsync()
    {
        var professions = await _professionAppService.GetAllProfessionDto();
        Professions = new ObservableCollection<ProfessionModel>(professions.Select(p => new ProfessionModel { Name = p.Name, Dto = p }));
        var selectedId = SelectedProfession?.Dto?.Id ?? Client.ProfessionId;
        SelectedProfession = Professions.FirstOrDefault(p => p.Dto.Id == selectedId);
    }

    private async Task ReloadTagsAsync()
    {
        // Tags already ticked on screen stay ticked; on the first load the client's tags are.
        var selected = Tags.Count > 0
            ? Tags.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToHashSet()
            : (Client.TagIds ?? []).ToHashSet();
        var tags = await _tagAppService.GetAllTagDto();
        Tags = new ObservableCollection<TagModel>(tags.Select(t => new TagModel
        {
            Name = t.Name,
            Dto = t,
            Color = ParseBrush(t.Color),
            IsSelected = selected.Contains(t.Id)
        }));
        // The count follows the new list's ticks.
        await TagsSelectionCountChanged();
    }

    private static SolidColorBrush ParseBrush(string? color)
    {
        // A colour that does not parse shows gray, as a new tag does.
        try { return SolidColorBrush.Parse(color ?? string.Empty); }
        catch (Exception) { return new SolidColorBrush(Colors.Gray); }
    }

    public Task SelectContactGroup(ContactGroupModel group)
    {
        // Picking the selected group again clears it, so the same call toggles the choice.
        SelectedGroup = SelectedGroup == group ? null : group;
        return Task.CompletedTask;
    }

    public Task SelectProfession(ProfessionModel profession)
    {
        SelectedProfession = SelectedProfession == profession ? null : profession;
        return Task.CompletedTask;
    }

    public Task TagsSelectionCountChanged()
    {
        // Recomputed from the ticks, so it must be called again whenever a tag's IsSelected
        // changes.
        SelectedTagsCount = Tags.Count(t => t.IsSelected);
        return Task.CompletedTask;
    }

    public async Task CloseAddEditContactGroupView()
    {
        IsOpenAddEditContactGroupView = false;
        // A cancelled editor leaves the list as it was; only a save reloads it.
        if (AddEditContactGroupVm.IsSaved) await ReloadGroupsAsync();
    }

    public async Task CloseAddEditProfessionsView()
    {
        IsOpenAddEditProfessionView = false;
        if (AddEditProfessionVm.IsSaved) await ReloadProfessionsAsync();
    }

    public async Task CloseAddEditTagView()
    {
        IsOpenAddEditTagView = false;
        if (AddEditTagVm.IsSaved) await ReloadTagsAsync();
    }

    private async Task ConfirmDeleteAsync(Func<Task> delete)
    {
        var confirmation = new ConfirmationViewModel(delete, LanguageLocalizer.Instance["AreYouSureYouWantToDelete"]);
        await ShowDialogDelete.Handle(confirmation);
    }

    public async Task DoShowDeleteDialogAsync(IInteractionContext<ConfirmationViewModel, ConfirmationViewModel?> interaction)
    {
        // Only a classic desktop lifetime has a main window to own the dialog; otherwise no dialog
        // is shown.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
        var dialog = new ConfirmationWindow { DataContext = interaction.Input };
        // The dialog is modal over the main window, and its result is passed back as the
        // interaction's output.
        var result = await dialog.ShowDialog<ConfirmationViewModel>(desktop.MainWindow);
        interaction.SetOutput(result);
    }

    /// <summary>
    /// Checks the record (attribute rules and the party-type rules), then creates or updates the
    /// client; the page closes with a result only when the client was stored.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        // Errors from an earlier attempt are cleared first.
        Error = string.Empty;
        // Only the date part of the picker value is kept.
        Client.BirthDate = BirthDate is { } date ? DateOnly.FromDateTime(date) : null;
        Client.GroupId = SelectedGroup?.Dto?.Id;
        Client.ProfessionId = SelectedProfession?.Dto?.Id;
        // The tag ids are rebuilt from the ticks on screen and replace the stored list.
        Client.TagIds = Tags.Where(t => t.IsSelected).Select(t => t.Dto.Id).ToList();

        var results = new List<ValidationResult>();
        // With validateAllProperties true, every validation attribute on Client is checked, not
        // only the required ones.
        if (!Validator.TryValidateObject(Client, new ValidationContext(Client), results, validateAllProperties: true))
        {
            // Each failed rule adds one line to the message shown.
            Error = string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
            return false;
        }

        try
        {
            if (IsEdit)
            {
                await _clientAppService.UpdateAsync(ObjectMapper.Map<EditClientDto>(Client));
                await _userAppService.SaveAuditLogs("Edit Client", "Client.Client.Service");
            }
            else
            {
                var created = await _clientAppService.CreateAsync(ObjectMapper.Map<CreateClientDto>(Client));
                // The new id is written back into Client, which is the object the page returns.
                Client.Id = created.Id;
                await _userAppService.SaveAuditLogs("Create Client", "Client.Client.Service");
                // The event goes out only for a creation and carries the created id and name.
                ApplicationServiceProvider.ResolveService<IModuleEventBus>().Publish(
                    new ClientCreatedEvent(created.Id, $"{created.FirstName} {created.LastName}"));
            }
        }
        catch (Exception ex)
        {
            // The innermost message names the cause (the database's refusal, say).
            Error = ex.GetBaseException().Message;
            return false;
        }

        // Closing with this view model as the result tells the opener that the client was stored.
        SlidingContentService.Instance.CloseSlidingContent<AddClientViewModel>(this);
        return true;
    }

    /// <summary>
    /// Closing with null means nothing was stored.
    /// </summary>
    private void ClosePage() => SlidingContentService.Instance.CloseSlidingContent<AddClientViewModel>(null);
}
