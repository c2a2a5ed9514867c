/*
 * Drives the settings screens' view models on the program's own services: every test first awaits
 * the signed-in master page, then builds a view model, runs its commands and reads the outcome
 * back through application services. Each test instance creates one dependency-injection scope on
 * first use, reuses it for every view model and service it resolves, and disposes it with the
 * instance. OpenAsync builds a view model in that scope and pumps the UI dispatcher until the view
 * model reports it has loaded. Some tests show real views in a headless window and drive them with
 * pointer and key input. Others swap the session user or the application lifetime and put them
 * back in finally blocks.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Headless;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Modules.Settings.Editors;
using CytaVex.Modules.Settings.ViewModels.Tabs.Chantier;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.EmailSettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.Roles;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using CytaVex.Modules.Settings.ViewModels.Tabs.Validations;
using CytaVex.Modules.Settings.ViewModels.Tabs.VatRates;
using CytaVex.Roles;
using CytaVex.Users;
using CytaVex.Users.Dto;
using CytaVex.Validations;
using CytaVex.Crm;
using CytaVex.Modules.Settings.ViewModels.Tabs.Hr;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using CytaVex.Modules.Settings.Views.Tabs.Printing;
using CytaVex.Modules.Settings.ViewModels.Tabs.Documents;
using CytaVex.Modules.Settings.ViewModels.Tabs.Database;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Authorization;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Data;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Threading;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using CytaVex.Modules.Settings.Views.Tabs.UserTabs;
using CytaVex.Apps.MVVM.ViewModels;

namespace CytaVex.Modules.Settings.Tests;

/// <summary>One short test a settings job, on the signed-in program's own services.</summary>
public class SettingsJobTests : IDisposable
{
    // A scope of its own: the master page keeps loading in the background through the root scope.
    private IServiceScope _scope;

    /// <summary>
    /// The scope is created on the first read, so a test that never asks for a service creates
    /// none. Every later read in the same test returns the same provider, so view models and
    /// services resolved through it share one set of scoped instances.
    /// </summary>
    private IServiceProvider Services => (_scope ??= ShellSession.Services.CreateScope()).ServiceProvider;

    /// <summary>
    /// xUnit disposes the test class instance after its test. The null check covers a test that
    /// never touched Services.
    /// </summary>
    public void Dispose() => _scope?.Dispose();

    /// <summary>
    /// GetRequiredService throws for an unregistered type, so a missing registration fails the test
    /// here rather than later on a null.
    /// </summary>
    private T Service<T>() => Services.GetRequiredService<T>();

    /// <summary>Creates the view model as the program does and waits for its own first load.</summary>
    private Task<T> OpenAsync<T>(params object[] args) where T : LazyLoadedViewModelBase =>
        OpenAsync<T>(null, args);

    /// <summary>
    /// ActivatorUtilities matches args to constructor parameters by type and resolves the remaining
    /// parameters from the test's scope. beforeLoad runs after construction but before the
    /// dispatcher is pumped, so it can change state before the view model's scheduled load runs, as
    /// the journal test does with ScopeToRecord.
    /// </summary>
    private async Task<T> OpenAsync<T>(Action<T> beforeLoad, params object[] args) where T : LazyLoadedViewModelBase
    {
        var vm = ActivatorUtilities.CreateInstance<T>(Services, args);
        beforeLoad?.Invoke(vm);
        // Each round runs the queued UI-thread jobs, where the view model's self-scheduled load
        // moves forward, then yields 10 ms for awaited work. 500 rounds cap the wait at about five
        // seconds of delay.
        for (var i = 0; i < 500 && !vm.IsLoaded; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        // When the rounds run out, the test fails here instead of returning a view model that has
        // not finished loading.
        Assert.True(vm.IsLoaded);
        return vm;
    }

    /// <summary>
    /// Runs the view model's load again directly, so a screen already open can be checked against
    /// data another service has since changed.
    /// </summary>
    private static async Task ReloadAsync(LazyLoadedViewModelBase vm) => await vm.InitializeAsync();

    /// <summary>The form that adds a user, its fields filled.</summary>
    private async Task<UserAddEditViewModel> NewUserFormAsync(string userName, string name, string surname, string password)
    {
        var editor = await OpenAsync<UserAddEditViewModel>();
        editor.SelectedUser.UserName = userName;
        editor.SelectedUser.Name = name;
        editor.SelectedUser.Surname = surname;
        // The email is built from the user name and a fixed domain, so each form gets a distinct
        // address; one test overwrites it afterwards.
        editor.SelectedUser.EmailAddress = userName + "@tizi.dz";
        // The chained assignment gives both password fields the same value, so a password mismatch
        // never causes the save errors these tests check for.
        editor.NewPassword = editor.ConfirmPassword = password;
        return editor;
    }

    [AvaloniaFact]
    public async Task The_company_profile_is_saved_and_an_empty_address_is_refused()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<CompanySettingsTabViewModel>();

        // An empty address must leave the save flagged as an error. The successful save below then
        // shows that the flag clears again.
        tab.CompanySettingDto.Address = "";
        await tab.UpdateCommand.Execute();
        Assert.True(tab.IsSaveMessageAnError);

        tab.CompanySettingDto.Name = "Promotion Tizi";
        tab.CompanySettingDto.Address = "12 rue des Oliviers";
        // Subscribe starts the add command without awaiting it. Rows[0] is read on the very next
        // line.
        tab.Contact.Emails.AddCommand.Execute().Subscribe();
        tab.Contact.Emails.Rows[0].Email = "contact@tizi.example";
        await tab.UpdateCommand.Execute();
        Assert.False(tab.IsSaveMessageAnError);

        var companies = Service<ICompanyService>();
        // The ! asserts that a current company is selected. Reading the company back through the
        // service checks what was stored, not just what the tab holds.
        var id = Service<ICompanyContextService>().GetCurrentCompanyId()!.Value;
        var saved = await companies.GetAsync(id);
        Assert.Equal("Promotion Tizi", saved.Name);
        Assert.Equal(["contact@tizi.example"], saved.ContactData.Emails);
    }

    // The companies tab (like the sidebar's switcher) keeps its scope while another screen renames
    [AvaloniaFact]
    public async Task A_renamed_company_shows_its_new_name_and_address_in_the_companies_list()
    {
        await SignedIn.MasterAsync();
        var list = await OpenAsync<CompaniesManagerTabViewModel>();
        // The rename goes through a per-call service outside the tab's scope. The tab keeps what
        // it loaded until ReloadAsync, which must then return the new name and address.
        var companies = ApplicationServiceProvider.CreatePerCallService<ICompanyService>();
        var company = await companies.GetAsync(Service<ICompanyContextService>().GetCurrentCompanyId()!.Value);
        company.Name = "Tizi Habitat";
        company.Address = "8 rue des Frères Bouadou";
        await companies.UpdateAsync(company);

        await ReloadAsync(list);
        Assert.Contains(list.Companies, c => c.Name == "Tizi Habitat" && c.Address == "8 rue des Frères Bouadou");
    }

    [AvaloniaFact]
    public async Task A_user_is_added_with_a_role_and_an_administrator_resets_the_password()
    {
        await SignedIn.MasterAsync();
        var editor = await NewUserFormAsync("nadia", "Nadia", "Benali", "Nadia-2026!");
        await editor.SaveCommand.Execute();
        Assert.True(editor.IsShowSaveError); // no role chosen yet

        // Picking the first role and clearing the old error text means the null check after the
        // second save can only see an error from that save.
        editor.Roles.First().IsSelected = true;
        editor.SaveErrorText = null;
        await editor.SaveCommand.Execute();
        Assert.Null(editor.SaveErrorText);
        var users = Service<IUserAppService>();
        // Single fails if the save stored no user or more than one user with this name.
        var nadia = (await users.GetAllUsers()).Single(u => u.UserName == "nadia");

        // ActivatorUtilities hands the listed user to the dialog's constructor.
        var reset = ActivatorUtilities.CreateInstance<ResetPasswordDialogWindowViewModel>(Services, nadia);
        reset.NewPassword = "Other-2026!";
        reset.ConfirmPassword = "Different-2026!";
        // Mismatched confirmation: ResetAsync returns false and raises the error flag. Once both
        // fields match, the same call returns true.
        Assert.False(await reset.ResetAsync(null));
        Assert.True(reset.IsShowSaveError);
        reset.ConfirmPassword = "Other-2026!";
        Assert.True(await reset.ResetAsync(null));
    }

    // A domain of four letters or more, such as .info, makes a valid address
    [AvaloniaFact]
    public async Task A_user_whose_email_address_ends_in_a_four_letter_domain_is_saved()
    {
        await SignedIn.MasterAsync();
        var editor = await NewUserFormAsync("lyes", "Lyes", "Ferhat", "Lyes-2026!");
        // Overwrites the derived address after the form is filled but before the save.
        editor.SelectedUser.EmailAddress = "lyes@tizi.info";
        editor.Roles.First().IsSelected = true;
        await editor.SaveCommand.Execute();

        Assert.Null(editor.SaveErrorText);
        Assert.Contains(await Service<IUserAppService>().GetAllUsers(), u => u.UserName == "lyes" && u.EmailAddress == "lyes@tizi.info");
    }

    // The role list sits in a popup; a press on a row picks the role
    [AvaloniaFact]
    public async Task A_role_pressed_in_the_user_form_is_picked_and_the_user_is_saved_with_it()
    {
        await SignedIn.MasterAsync();
        var editor = await NewUserFormAsync("yacine", "Yacine", "Mansouri", "Yacine-2026!");
        var window = new Window { Width = 900, Height = 900, Content = new UserAddEditView { DataContext = editor } };
        window.Show();
        // Running the queued jobs lets the window lay out its view, so the visual tree exists
        // before it is searched.
        Dispatcher.UIThread.RunJobs();

        // The toggle is found by its name. A click on it opens the popup whose PlacementTarget is
        // that toggle.
        var toggle = window.GetVisualDescendants().OfType<ToggleButton>().Single(t => t.Name == "RolesToggleButton");
        PointerInput.Click(window, toggle);
        // Inside the popup, the row is the first Border whose data is the first role and whose
        // child is a TextBlock.
        var row = window.GetVisualDescendants().OfType<Popup>().Single(p => p.PlacementTarget == toggle).Child.GetVisualDescendants().OfType<Border>()
            .First(b => b.DataContext == editor.Roles[0] && b.Child is TextBlock);
        // The click goes to the row's own top level, which for popup content need not be the
        // window.
        PointerInput.Click(TopLevel.GetTopLevel(row), row);
        // A count of 1 shows the click picked exactly one role.
        Assert.Equal(1, editor.SelectedRolesCount);
        await editor.SaveCommand.Execute();
        window.Close();

        Assert.Null(editor.SaveErrorText);
        var users = Service<IUserAppService>();
        // The user list only supplies the id. GetAsync loads the full user, and its role names
        // must be exactly the one picked role.
        var saved = await users.GetAsync((await users.GetAllUsers()).Single(u => u.UserName == "yacine").Id);
        Assert.Equal([editor.Roles[0].RoleDto.Name], saved.RoleNames);
    }

    // The users tab keeps its scope while the form, in a scope of its own, changes a user's roles
    [AvaloniaFact]
    public async Task A_user_whose_roles_are_changed_is_listed_and_opened_again_with_the_new_role_only()
    {
        await SignedIn.MasterAsync();
        // Takes the first two role names. The test needs at least two roles, or roles[1] throws;
        // the user is created with only the first.
        var roles = (await Service<IRoleAppService>().GetAllRolesWithBasicDetails()).Select(r => r.Name).Take(2).ToArray();
        await ApplicationServiceProvider.CreatePerCallService<IUserAppService>().CreateAsync(new CreateUserDto
        {
            UserName = "amel", Name = "Amel", Surname = "Kaci", EmailAddress = "amel@tizi.dz", RoleNames = [roles[0]], Password = "Amel-2026!"
        });
        var tab = await OpenAsync<UserTabViewModel>();
        // Hooks the sliding-panel open event to capture the form the edit command opens, then
        // starts the command without awaiting it. Pumps the dispatcher until the form has loaded
        // or 500 rounds pass, and unhooks the handler so a second call starts clean. The command's
        // task is returned and awaited once the form is saved or closed.
        async Task<(UserAddEditViewModel, Task)> EditAsync()
        {
            UserAddEditViewModel form = null;
            EventHandler<SlidingContent> grab = (_, content) => form = content.ContentVm as UserAddEditViewModel;
            SlidingContentService.Instance.OpenSlidingContentEvent += grab;
            var editing = tab.EditUserCommand.Execute(tab.UsersList.Single(u => u.UserName == "amel")).ToTask();
            for (var i = 0; i < 500 && form?.IsLoaded != true; i++)
            {
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(10);
            }
            SlidingContentService.Instance.OpenSlidingContentEvent -= grab;
            return (form, editing);
        }

        var (form, editing) = await EditAsync();
        // Leaves only the second role selected.
        foreach (var role in form.Roles) role.IsSelected = role.RoleDto.Name == roles[1];
        await form.SaveCommand.Execute();
        await editing;
        // The tab's list, still in the tab's own scope, must show only the new role after the edit
        // completes.
        Assert.Equal([roles[1]], tab.UsersList.Single(u => u.UserName == "amel").RoleNames);

        (form, editing) = await EditAsync();
        // A freshly opened form must load with only the new role selected.
        Assert.Equal([roles[1]], form.Roles.Where(r => r.IsSelected).Select(r => r.RoleDto.Name));
        // Closing the form lets the second edit command finish.
        await form.CloseCommand.Execute();
        await editing;
    }

    [AvaloniaFact]
    public async Task A_role_is_made_from_a_template_and_a_nameless_role_is_refused()
    {
        await SignedIn.MasterAsync();
        var editor = await OpenAsync<AddEditRoleViewModel>();
        // A new editor with no name: SaveAsync returns null instead of a role.
        Assert.Null(await editor.SaveAsync());
        // Every module and permission of the matrix is named in words (not as "fr:Achats").
        Assert.DoesNotContain(editor.Permissions.Rows.SelectMany(row => new[] { row.ModuleName, row.PermissionName }),
            name => LanguageLocalizer.Instance[name].EndsWith(":" + name));

        editor.RoleName = "Comptable2";
        editor.DisplayName = "Comptable bis";
        // The template supplies the permissions. The saved role must have at least one, and each
        // must belong to the template's set.
        editor.SelectedTemplate = RoleTemplates.Comptable;
        var saved = await editor.SaveAsync();
        Assert.NotNull(saved);

        var granted = await Service<IRoleAppService>().GetAllPermissionsByRoleIdAsync(saved.Id);
        Assert.NotEmpty(granted);
        Assert.All(granted, p => Assert.Contains(p.Name, RoleTemplates.Comptable.Permissions));

        // A newly opened roles tab must list the new role by its id.
        var tab = await OpenAsync<RolesTabViewModel>();
        Assert.Contains(tab.Roles, row => row.Role.Id == saved.Id);
    }

    [AvaloniaFact]
    public async Task The_works_acceptance_deadlines_are_saved()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<ChantierSettingsTabViewModel>();
        tab.DecennaleYears = 11;
        // A null retention period is saved, and a fresh tab reads it back as 0.
        tab.RetentionReleaseMonths = null;
        await tab.SaveCommand.Execute();

        var again = await OpenAsync<ChantierSettingsTabViewModel>();
        Assert.Equal(11, again.DecennaleYears);
        Assert.Equal(0, again.RetentionReleaseMonths);
    }

    [AvaloniaFact]
    public async Task An_approval_rule_holds_a_request_and_the_approver_rejects_only_with_a_reason_then_approves()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<ValidationsTabViewModel>();
        // Exactly one rule covers SMS campaigns. Enabling it, making it always required and giving
        // it the Admin role makes the next such act wait for approval.
        var rule = tab.Rules.Single(r => r.ActType == ValidationActType.SmsCampaign);
        rule.IsEnabled = true;
        rule.AlwaysRequired = true;
        rule.SelectedRole = tab.AvailableRoles.Single(r => r.Name == "Admin");
        await tab.SaveRulesCommand.Execute();

        var executed = false;
        var validations = Service<IValidationService>();
        // The amount is 100 and the summary is how the request is found later. The callback stays
        // unrun while the request waits.
        await validations.SubmitOrExecuteAsync(ValidationActType.SmsCampaign, 100m, "Campagne de printemps", Guid.NewGuid(),
            () => { executed = true; return Task.CompletedTask; });
        Assert.False(executed);

        // The tab's pending list was loaded before the submission, so it is loaded again.
        await ReloadAsync(tab);
        var pending = tab.Pending.Single(p => p.Summary == "Campagne de printemps");
        // A reject with no reason given raises the error flag and leaves the request pending.
        await tab.RejectCommand.Execute(pending);
        Assert.True(tab.IsShowSaveError);
        Assert.Contains(pending, tab.Pending);

        // Separation of duties: the requester cannot approve, another administrator can.
        await tab.ApproveCommand.Execute(pending);
        // An approval by the user who submitted the request leaves it pending.
        Assert.Contains(pending, tab.Pending);

        var users = Service<IUserAppService>();
        // Creates a second administrator and puts that user into the session, so the approval runs
        // as someone other than the requester.
        await users.CreateAsync(new CreateUserDto
        {
            UserName = "karim", Name = "Karim", Surname = "Haddad", EmailAddress = "karim@tizi.dz",
            RoleNames = ["Admin"], Password = "Karim-2026!"
        });
        var login = Service<LoginService>();
        await LoginHelper.SetUserIntoSessionAsync(await LoginHelper.GetLoginResultAsync(login, "karim", "Karim-2026!"));
        try
        {
            await tab.ApproveCommand.Execute(pending);
            Assert.DoesNotContain(pending, tab.Pending);
        }
        finally
        {
            // Restores the original user even when an assertion fails, so the checks below and
            // later tests run as that user.
            await LoginHelper.SetUserIntoSessionAsync(await LoginHelper.GetLoginResultAsync(login, SignedIn.UserName, SignedIn.NewPassword));
        }
        // GetMineAsync runs as the restored requester, whose request must now read Approved.
        var mine = await validations.GetMineAsync();
        Assert.Equal(ValidationStatus.Approved, mine.Single(r => r.Summary == "Campagne de printemps").Status);
    }

    [AvaloniaFact]
    public async Task A_vat_rate_is_added_from_a_date()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<VatRatesTabViewModel>();
        tab.NewPercent = 7;
        tab.NewName = "Taux réduit";
        tab.NewEffectiveFrom = new DateTime(2031, 1, 1);
        await tab.AddCommand.Execute();
        // The tab's message is passed as the failure text, so a refused add reports its reason.
        Assert.False(tab.IsMessageAnError, tab.Message);
        Assert.Contains(tab.Rows, row => row.Name == "Taux réduit");
    }

    [AvaloniaFact]
    public async Task The_sending_server_is_saved_and_a_test_without_address_is_refused()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<EmailSettingsTabViewModel>();
        tab.Host = "localhost";
        tab.Port = 2525;
        tab.FromAddress = "erp@tizi.example";
        await tab.SaveAsync();
        // A save sets the green status key, and the host is read back from the settings service to
        // confirm it was stored.
        Assert.Equal("GreenBrush", tab.StatusBrushKey);
        Assert.Equal("localhost", (await Service<ISmtpSettingsAppService>().GetAsync()).Host);

        // With an empty test address, the test run is refused and the status key turns red.
        tab.TestAddress = "";
        await tab.TestAsync();
        Assert.Equal("RedBrush", tab.StatusBrushKey);
    }

    [AvaloniaFact]
    public async Task The_journal_lists_changes_and_narrows_to_one_record()
    {
        await SignedIn.MasterAsync();
        var deadlines = await OpenAsync<ChantierSettingsTabViewModel>();
        // Saving the deadlines gives the journal at least one change to list.
        deadlines.MinGapMonths = 6;
        await deadlines.SaveCommand.Execute();
        var journal = await OpenAsync<LogsViewModel>();
        Assert.NotEmpty(journal.Items);

        // ScopeToRecord runs before the first load and names an entity type and id that match no
        // record.
        var scoped = await OpenAsync<LogsViewModel>(vm => vm.ScopeToRecord("NoSuchEntity", Guid.NewGuid().ToString()));
        // Gives the scoped list up to 200 rounds to reach zero rows before the assertion.
        for (var i = 0; i < 200 && scoped.Items.Count > 0; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.Empty(scoped.Items);
    }

    [AvaloniaFact]
    public async Task A_public_holiday_is_added_to_the_year()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<HrSettingsTabViewModel>();
        // A date in the current year, so the holiday falls in the year the tab shows.
        tab.NewHolidayDate = new DateTime(DateTime.Today.Year, 11, 1);
        tab.NewHolidayName = "Fête de la Révolution";
        await tab.AddHolidayCommand.Execute();
        Assert.Contains(tab.Holidays, h => h.Name == "Fête de la Révolution");
    }

    [AvaloniaFact]
    public async Task A_printable_document_is_edited_block_by_block_with_undo_and_saved()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<PrintingTabViewModel>();
        Assert.Null(tab.LoadErrorText);
        var row = tab.Documents.First();

        // The document's key and name go to the editor's constructor.
        var editor = await OpenAsync<DocumentTemplateEditorViewModel>(row.Key, row.Name);
        var window = new Avalonia.Controls.Window { Content = new DocumentTemplateEditorView { DataContext = editor, ViewModel = editor } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.True(editor.Blocks.Count > 1);

        var first = editor.Blocks[0];
        // Moving block 0 to index 1 keeps the same instance and makes an undo step available.
        editor.MoveBlock(0, 1);
        Assert.Same(first, editor.Blocks[1]);
        Assert.True(editor.CanUndo);
        await editor.UndoCommand.Execute();
        // ToBlock results are compared rather than instances, so the check holds whether undo
        // restores the same object or an equal one.
        Assert.Equal(first.ToBlock(), editor.Blocks[0].ToBlock());
        window.Close();

        // SaveAsync returns a list of problems, and an empty list means the template was accepted.
        var problems = await editor.SaveAsync();
        Assert.Empty(problems);
    }

    // A table dropped in for a list prints a row per item; once the list name is cleared the hint goes
    [AvaloniaFact]
    public async Task A_table_inserted_for_a_list_shows_the_repeat_hint_until_its_list_name_is_cleared()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<PrintingTabViewModel>();
        var templates = Service<CytaVex.Print.Documents.IDocumentTemplateService>();
        DocumentTemplateRowVm row = null;
        // Looks for the first document whose English template has a tag group with a RepeatOver,
        // since only such a group offers a table.
        foreach (var each in tab.Documents)
        {
            if ((await templates.GetAsync(each.Key, CytaVex.Enums.Language.English)).Tags.Any(group => group.RepeatOver is not null))
            {
                row = each;
                break;
            }
        }
        Assert.NotNull(row);

        var editor = await OpenAsync<DocumentTemplateEditorViewModel>(row.Key, row.Name);
        var window = new Window { Width = 1400, Height = 1000, Content = new DocumentTemplateEditorView { DataContext = editor, ViewModel = editor } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The button is bound to a tag group that shows the table offer and runs
        // InsertTableForCommand. A click inserts a table and selects it.
        var offer = window.GetVisualDescendants().OfType<Button>()
            .First(b => b.DataContext is DocumentTagGroupVm { ShowsTableOffer: true } && b.Command == editor.InsertTableForCommand);
        PointerInput.Click(window, offer);
        var table = Assert.IsType<TableBlockVm>(editor.SelectedBlock);
        // The inserted table takes its RepeatOver from the group, so the value must not be empty.
        Assert.False(string.IsNullOrEmpty(table.RepeatOver));
        var hint = window.GetVisualDescendants().OfType<TextBlock>()
            .Single(t => t.DataContext == table && t.Text == LanguageLocalizer.Instance["BlockTableRepeatsHint"]);
        Assert.True(hint.IsVisible);

        // The first visible text box bound to the table is the repeat box. The click focuses it,
        // select-all and Backspace clear it, and the queued jobs push the empty text through
        // before the window closes.
        var repeatBox = window.GetVisualDescendants().OfType<TextBox>().First(t => t.DataContext == table && t.IsEffectivelyVisible);
        PointerInput.Click(window, repeatBox);
        repeatBox.SelectAll();
        window.KeyPress(Avalonia.Input.Key.Back, Avalonia.Input.RawInputModifiers.None, Avalonia.Input.PhysicalKey.Backspace, null);
        Dispatcher.UIThread.RunJobs();
        window.Close();

        // Cleared text leaves RepeatOver as an empty string, not null, and the hint is hidden.
        Assert.Equal(string.Empty, table.RepeatOver);
        Assert.False(hint.IsVisible);
    }

    [AvaloniaFact]
    public async Task The_company_reference_documents_are_listed()
    {
        await SignedIn.MasterAsync();
        var files = Service<CytaVex.Files.IFilesService>();
        // The u8 literal supplies the file's bytes as UTF-8.
        await files.UploadFile("reglement.txt", "Règlement intérieur"u8.ToArray());
        var tab = await OpenAsync<DocumentsTabViewModel>();
        Assert.Null(tab.LoadErrorText);
    }

    [AvaloniaFact]
    public async Task Off_sql_server_the_database_section_reports_its_statistics_unreadable_and_still_locks_accounting()
    {
        await SignedIn.MasterAsync();
        var tab = await OpenAsync<DatabaseTabViewModel>();
        Assert.NotNull(tab.LoadErrorText); // the statistics read sys.database_files, which only SQL Server has

        // The accounting lock is applied even though the statistics could not be read, and it is
        // read back through the company service.
        tab.AccountingLockedUntil = new DateTime(2025, 12, 31);
        await tab.ApplyAccountingLockCommand.Execute();
        Assert.Equal(new DateTime(2025, 12, 31), await Service<ICompanyService>().GetAccountingLockedUntilAsync());
    }

    [AvaloniaFact]
    public async Task A_company_is_created_and_one_without_address_is_refused()
    {
        await SignedIn.MasterAsync();
        var editor = await OpenAsync<AddEditCompanyViewModel>();
        editor.CompanyName = "Tizi Immobilier";
        await editor.SaveCommand.Execute();
        // A company with only a name is refused with this exact message. Once an address is added,
        // it appears among up to 100 listed companies.
        Assert.Equal("Address is required", editor.SaveErrorText);

        editor.Address = "3 place du Marché";
        await editor.SaveCommand.Execute();
        var companies = (await Service<ICompanyService>().GetAllAsync(new CytaVex.Domain.PagedInputDto { MaxResultCount = 100 })).Items;
        Assert.Contains(companies, c => c.Name == "Tizi Immobilier" && c.Address == "3 place du Marché");
    }

    // A confirmed purge of the assistant's usage older than two years says how many rows went
    [AvaloniaFact]
    public async Task The_ai_usage_purge_says_how_many_old_rows_it_removed()
    {
        await SignedIn.MasterAsync();
        // The entry is dated 30 months back, beyond the two-year limit, so the purge has a row to
        // remove.
        Service<CytaVex.Ai.IAiUsageLog>().Record(new CytaVex.Ai.AiUsageEntry { Purpose = "InvoiceReading", Moment = DateTime.Now.AddMonths(-30), Succeeded = true, UserId = 1 });
        var tab = ActivatorUtilities.CreateInstance<CytaVex.Modules.Settings.ViewModels.Tabs.Ai.AiSettingsTabViewModel>(Services);
        // The application lifetime field is set by reflection to a desktop lifetime whose main
        // window is a shown window, so the purge's confirmation opens as a window owned by it.
        var lifetime = typeof(Avalonia.Application).GetField("_applicationLifetime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;
        var main = new Window();
        main.Show();
        lifetime.SetValue(Avalonia.Application.Current, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try
        {
            var purge = tab.PurgeUsageCommand.Execute().ToTask();
            // Pumps until the confirmation window appears, then confirms it through its view model
            // so the purge can finish.
            for (var i = 0; i < 200 && main.OwnedWindows.Count == 0; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(10); }
            await ((CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationViewModel)main.OwnedWindows[0].DataContext!).ConfirmCommand.Execute();
            await purge;
        }
        finally
        {
            // The lifetime is reset and the window closed even on failure, so later tests do not
            // inherit them.
            lifetime.SetValue(Avalonia.Application.Current, null);
            main.Close();
        }
        // The expected text is the localized sentence for a count of one removed row.
        Assert.Equal(Plural.Sentence(1, "AiUsagePurgedOne", "AiUsagePurgedMany"), tab.UsageResult);
    }
}
