using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.Module.Suppliers.Views;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Authorization;
using CytaVex.Carriers;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Collaboration;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI;
using static CytaVex.Apps.Tests.CrmJobTests;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Apps.Tests;

/// <summary>The supplier jobs SupplierJobTests leaves out, and the rules they rest on.</summary>
public class SupplierMoreJobTests
{
    private static T Service<T>() where T : notnull => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Appends the first five hex digits of a new Guid, e.g. "Ville" becomes "Ville 3fa9c", so that
    /// Single, search and filters match only the records this test made.
    /// </summary>
    private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N")[..5];

    /// <summary>
    /// Polls up to 100 times, 50 ms apart (about five seconds). It then asserts the condition once
    /// more, so a timeout fails the test instead of falling through.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var wait = 0; wait < 100 && !condition(); wait++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// The same polling as Until, for conditions that need a service call such as LinkedAsync; each
    /// attempt awaits the condition anew.
    /// </summary>
    private static async Task UntilAsync(Func<Task<bool>> condition)
    {
        for (var wait = 0; wait < 100 && !await condition(); wait++)
            await Task.Delay(50);
        Assert.True(await condition());
    }

    /// <summary>
    /// Creates the supplier and then reads it back by id, so callers work with the stored record
    /// rather than the object they passed in.
    /// </summary>
    private static async Task<Supplier> NewSupplierAsync(string name, string city = "Oran")
    {
        var created = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = name, Phone = "0550112233", CompanyCity = city });
        return await Service<ISupplierAppService>().GetByIdAsync(created.Id);
    }

    private static Task<GetProjectDto> NewProjectAsync(string name) =>
        Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "3 rue des Pins", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });

    /// <summary>
    /// True once the project's supplier list holds this supplier. It serves as a poll condition
    /// after linking and as a direct check after unlinking.
    /// </summary>
    private static async Task<bool> LinkedAsync(Guid projectId, Guid supplierId) =>
        (await Service<ISupplierAppService>().GetProjectSuppliersAsync(projectId)).Any(s => s.Id == supplierId);

    // The list searches, filters by category ("All" is no filter) and by owner, names the owner, and exports the page.
    [AvaloniaFact]
    public async Task The_supplier_list_searches_filters_by_category_and_owner_and_exports()
    {
        await SignedIn.MasterAsync();
        // The unique city is the only value both suppliers share, so searching for it returns
        // exactly these two.
        var city = Unique("Ville");
        var category = await Service<ISupplierAppService>().AddCategoryAsync(new Category { Name = Unique("Ferraillage") });
        var mine = await NewSupplierAsync(Unique("Ferro Est"), city);
        var other = await NewSupplierAsync(Unique("Ferro Ouest"), city);
        // Only the first supplier gets the category and an owner, so each later filter separates
        // the two.
        await Service<ISupplierAppService>().UpdateSupplierCategoriesAsync(mine.Id, [category.Id]);
        await Service<IEntityAssignmentService>().SetOwnerAsync(new EntityRef("supplier", mine.Id), AppSession.UserId);

        var list = Create<SupplierListViewModel>();
        // The wait also covers the category filters, because SelectedCategoryFilter is picked from
        // that list further down.
        await Until(() => list.IsLoaded && list.CategoryFilters.Any(c => c.Id == category.Id));
        // The page is shown in a real window so that its rows render, and the other supplier's
        // name can then be found as a TextBlock.
        var window = new Window { Width = 1200, Height = 800, Content = new SupplierListPage { DataContext = list } };
        window.Show();
        // The city is searched in upper case while it is stored as "Ville …", so a count of two
        // means the search ignores case.
        list.SearchText = city.ToUpperInvariant();
        await Until(() => list.IsLoaded && list.SupplierList?.Count == 2);
        Assert.Null(list.LoadErrorText);
        await Until(() => window.GetVisualDescendants().OfType<TextBlock>().Any(text => text.Text == other.CompanyName));
        window.Close();

        list.SelectedCategoryFilter = list.CategoryFilters.Single(c => c.Id == category.Id);
        await Until(() => list.IsLoaded && list.SupplierList.Count == 1);
        Assert.Equal(mine.Id, list.SupplierList[0].Id);

        // The first filter entry stands for "All"; selecting it drops the category filter, so both
        // suppliers come back before the owner filter is tried.
        list.SelectedCategoryFilter = list.CategoryFilters[0];
        await Until(() => list.IsLoaded && list.SupplierList.Count == 2);
        list.IsShowingMine = true;
        // With IsShowingMine only the owned supplier stays, and the wait also requires its
        // OwnerName to be filled.
        await Until(() => list.IsLoaded && list.SupplierList.Count == 1 && !string.IsNullOrEmpty(list.SupplierList[0].OwnerName));
        Assert.Equal(mine.Id, list.SupplierList[0].Id);

        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
        await OnDesktopAsync(path, () => list.ExportCommand.Execute().ToTask());
        var lines = File.ReadAllLines(path);
        File.Delete(path);
        // One header line plus one row shows that the export holds only the filtered page. The row
        // starts with the company name followed by a semicolon separator.
        Assert.Equal(2, lines.Length);
        Assert.StartsWith(mine.CompanyName + ";", lines[1]);
        Assert.DoesNotContain(other.CompanyName, lines[1]);
    }

    // The form saves categories (a new one made in the form), tags, a linked client and the
    // filled bank accounts; an edit shows them again, renames the category and drops the account.
    [AvaloniaFact]
    public async Task The_supplier_form_saves_categories_tags_client_and_bank_accounts_and_edits_them()
    {
        await SignedIn.MasterAsync();
        var tag = await Service<ITagAppService>().CreateAsync(Unique("Fiable"), "#2E7D32");
        var client = await Service<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = "Lien", LastName = "Fournisseur", Phone = "05" + Random.Shared.Next(10000000, 99999999),
            Email = "lien" + Guid.NewGuid().ToString("N")[..6] + "@example.test",
        });
        var categoryName = Unique("Plomberie");

        var form = Create<AddSupplierViewModel>();
        await LoadedAsync(form);
        // The category is made through the form's own category editor. The wait below lets it
        // reach SearchedCategories before the page is built.
        await form.OpenAddCategoryViewCommand.Execute();
        form.AddEditCategoryVm.Name = categoryName;
        await form.AddEditCategoryVm.SaveCommand.Execute();
        await Until(() => form.SearchedCategories.Any(c => c.Dto.Name == categoryName));
        // The window is tall so the new category's checkbox gets laid out. It is then clicked with
        // real pointer events to check that the view turns a click into selection.
        var window = new Window { Width = 1000, Height = 3000, Content = new AddSupplierPage { DataContext = form } };
        window.Show();
        CheckBox box = null;
        // Polls until the checkbox found by its content has a non-zero width, since layout only
        // completes after Show.
        await Until(() => (box = window.GetVisualDescendants().OfType<CheckBox>().FirstOrDefault(b => Equals(b.Content, categoryName))) is { Bounds.Width: > 0 });
        // TranslatePoint turns the box's centre into window coordinates, which MouseDown and
        // MouseUp expect.
        var centre = box.TranslatePoint(new Point(box.Bounds.Width / 2, box.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        await Until(() => form.SelectedCategoriesCount == 1);
        var category = form.SearchedCategories.Single(c => c.Dto.Name == categoryName);
        Assert.True(category.IsSelected);
        window.Close();
        await form.ToggleTagCommand.Execute(form.AllTags.Single(t => t.Dto.Id == tag.Id));
        form.SearchedClients.Single(c => c.Dto.Id == client.ClientId).IsSelected = true;
        // Two bank accounts are added but only the first is filled. The stored record is expected
        // to hold just one, so the blank row is not saved.
        await form.AddBankAccountCommand.Execute();
        await form.AddBankAccountCommand.Execute();
        form.BankAccounts[0].BankName = "BNA";
        form.BankAccounts[0].AccountNumber = "00200123456789";
        form.CompanyName = Unique("Sanitaire Plus");
        await form.SaveCommand.Execute();
        Assert.Empty(form.Error);

        var saved = (await Service<ISupplierAppService>().GetSuppliersAsync()).Single(s => s.CompanyName == form.CompanyName);
        var stored = await Service<ISupplierAppService>().GetByIdAsync(saved.Id);
        Assert.Equal(category.Dto.Id, Assert.Single(stored.Categories).Id);
        Assert.Equal("00200123456789", Assert.Single(stored.BankAccounts).AccountNumber);
        Assert.Equal(client.ClientId, Assert.Single(stored.Clients).Id);
        Assert.Contains(tag.Id.ToString(), stored.TagIds);

        // Passing the saved id opens the form on that supplier. It must show the stored name, the
        // one category and the selected tag again.
        var edit = Create<AddSupplierViewModel>(saved.Id);
        await LoadedAsync(edit);
        Assert.Equal(stored.CompanyName, edit.CompanyName);
        Assert.Equal(1, edit.SelectedCategoriesCount);
        Assert.True(edit.AllTags.Single(t => t.Dto.Id == tag.Id).IsSelected);
        var editedCategory = edit.SearchedCategories.Single(c => c.Dto.Id == category.Dto.Id);
        await edit.OpenEditCategoryViewCommand.Execute(editedCategory);
        edit.AddEditCategoryVm.Name = categoryName + " renommée";
        await edit.AddEditCategoryVm.SaveCommand.Execute();
        // Renaming through the editor must keep the category selected in the form, and the stored
        // category then carries the new name.
        await Until(() => edit.SearchedCategories.Any(c => c.Name == categoryName + " renommée" && c.IsSelected));
        await edit.RemoveBankAccountCommand.Execute(Assert.Single(edit.BankAccounts));
        await edit.SaveCommand.Execute();
        Assert.Empty(edit.Error);

        stored = await Service<ISupplierAppService>().GetByIdAsync(saved.Id);
        Assert.Empty(stored.BankAccounts);
        Assert.Equal(categoryName + " renommée", Assert.Single(stored.Categories).Name);
    }

    // The record's overview shows the evaluation, its purchases tab the order, the due and the
    // invoices, its history the linked project.
    [AvaloniaFact]
    public async Task A_supplier_record_shows_evaluations_orders_dues_invoices_and_projects()
    {
        await SignedIn.MasterAsync();
        var supplier = await NewSupplierAsync(Unique("Carrières du Sud"));
        var project = await NewProjectAsync(Unique("Résidence Atlas"));
        // Seeds every part the record shows: a project link, an order, an ad hoc due and an
        // evaluation.
        await Service<ISupplierProjectAppService>().CreateAsync(new CreateSupplierProjectDto { SupplierId = supplier.Id, ProjectId = project.Id, Date = DateTime.Today });
        var order = await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Agrégats",
            Lines = [new PurchaseOrderLineDto { Designation = "Gravier 15/25", Quantity = 10, UnitPrice = 1000m, VatRate = 19 }],
        });
        await Service<IPurchaseOrderAppService>().SendAsync(order.Id);
        await Service<ISupplierDueAppService>().CreateAdHocAsync(new CreateAdHocDueDto
        {
            SupplierId = supplier.Id, Label = "Acompte livraison", Amount = 5_000m, DueDate = DateTime.Today.AddDays(10),
        });
        // All three scores are 4, so the rating text below shows four filled stars out of five.
        await Service<ISupplierEvaluationService>().AddAsync(new SupplierEvaluationDto { SupplierId = supplier.Id, DelayScore = 4, QualityScore = 4, PriceScore = 4 });

        var record = Create<SupplierOverviewViewModel>(supplier);
        await LoadedAsync(record);
        var overview = await LoadedAsync(record.OverViewTabVm);
        Assert.Single(overview.Evaluations);
        Assert.Equal("★★★★☆", overview.RatingText);

        var purchases = record.PurchasesTabVm;
        Assert.Equal("Agrégats", Assert.Single(purchases.Orders).Subject);
        // The committed total of 11 900 is the order's 10 × 1 000 = 10 000 plus 19 % VAT of 1 900.
        Assert.Equal(Money.Exact(11_900m), purchases.CommittedText);
        Assert.Contains(purchases.Dues, due => due.Label == "Acompte livraison" && due.RemainingText == Money.Exact(5_000m));
        // Selecting the Invoices key starts that tab's load. The test waits for it, then expects
        // no load error and no invoices for this supplier.
        purchases.TabStrip.SelectedKey = "Invoices";
        await Until(() => purchases.IsLoaded);
        Assert.True(string.IsNullOrEmpty(purchases.LoadErrorText), purchases.LoadErrorText);
        Assert.False(purchases.HasInvoices);

        // The record's project list holds exactly the project linked through
        // ISupplierProjectAppService.
        Assert.Equal(project.Id, Assert.Single(record.ProjectsList).Id);
    }

    // On the record's Documents tab, a row's ⋮ → Open hands the stored bytes to the desktop's
    // opener, and ⋮ → Delete, once confirmed, removes the row.
    [AvaloniaFact]
    public async Task A_supplier_document_opens_and_is_deleted_from_the_record_tab()
    {
        await SignedIn.MasterAsync();
        var supplier = await NewSupplierAsync(Unique("Étanchéité Zêta"));
        // Uploads a small byte array as a document attached to this supplier.
        var upload = new AddEditDocumentViewModel(CytaVex.Enums.Module.Supplier, supplier.Id);
        upload.UseFile("devis.pdf", "%PDF-1.4 devis"u8.ToArray());
        await upload.SaveCommand.Execute();
        // The opener (xdg-open) is, for this test, a script that keeps the bytes it was handed.
        var folder = Directory.CreateTempSubdirectory("cytavex-opener-").FullName;
        var opened = Path.Combine(folder, "opened");
        // The script copies the file named by its first argument into the opened path. Its content
        // can then be compared with the uploaded bytes.
        File.WriteAllText(Path.Combine(folder, "xdg-open"), $"#!/bin/sh\ncat \"$1\" > '{opened}'\n");
        File.SetUnixFileMode(Path.Combine(folder, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // The folder is put first on PATH so this script is found before any other opener. The ':'
        // separator follows the Unix convention, and the old value is restored in finally.
        Environment.SetEnvironmentVariable("PATH", folder + ":" + path);

        var record = Create<SupplierOverviewViewModel>(supplier);
        try
        {
            // OnDesktopAsync supplies the desktop lifetime whose MainWindow receives the record's
            // page, so clicks go through a real window.
            await OnDesktopAsync(null, async () =>
            {
                var main = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime)!.MainWindow!;
                main.Width = 1400;
                main.Height = 900;
                main.Content = new SupplierOverviewPage { DataContext = record };
                await LoadedAsync(record);
                TabItem documents = null;
                // The Documents tab is found by name and clicked only once it has a non-zero
                // width.
                await Until(() => (documents = main.GetVisualDescendants().OfType<TabItem>().FirstOrDefault(tab => tab.Name == "DocumentsTab")) is { Bounds.Width: > 0 });
                Click(main, documents);

                // Finds the first visible row menu and clicks it if the flyout of its first button
                // is not open. It then picks the action whose text is the localized key. The whole
                // search is retried through Until until that action is laid out.
                async Task RowMenuAsync(string textKey)
                {
                    ToolbarAction item = null;
                    await Until(() =>
                    {
                        var menu = main.GetVisualDescendants().OfType<RowActions>().FirstOrDefault(r => r.IsEffectivelyVisible);
                        if (menu is null) return false;
                        if (menu.GetVisualDescendants().OfType<Button>().First().Flyout is not { IsOpen: true }) Click(main, menu);
                        item = menu.Actions.GetVisualDescendants().OfType<ToolbarAction>().FirstOrDefault(a => a.Text == LanguageLocalizer.Instance[textKey]);
                        return item is { Bounds.Width: > 0 };
                    });
                    // The action sits in the flyout's popup, whose visual root is its own top
                    // level, so the click is sent there rather than to the main window.
                    Click((TopLevel)item.GetVisualRoot()!, item);
                }

                await RowMenuAsync("Open");
                // Passes only once the opener has received exactly the bytes uploaded earlier.
                await Until(() => File.Exists(opened) && File.ReadAllText(opened) == "%PDF-1.4 devis");

                await RowMenuAsync("Delete");
                ConfirmationWindow dialog = null;
                // Delete asks for confirmation in a ConfirmationWindow owned by the main window;
                // running its ConfirmCommand removes the row.
                await Until(() => (dialog = main.OwnedWindows.OfType<ConfirmationWindow>().FirstOrDefault()) is not null);
                await ((ConfirmationViewModel)dialog.DataContext!).ConfirmCommand.Execute();
                await Until(() => record.FileList.Count == 0);
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
        // Besides the row disappearing, the files service must hold no file for this supplier.
        Assert.Empty(await Service<CytaVex.Files.IFilesService>().GetAllFileByModuleAndId(CytaVex.Enums.Module.Supplier, supplier.Id));
    }

    // The link dialog refuses to save without a supplier, links one to a project and refuses
    // a second link; the unlink dialog detaches it.
    [AvaloniaFact]
    public async Task A_supplier_is_linked_to_a_project_once_and_unlinked()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync(Unique("Résidence Cèdres"));
        // The supplier is read back through GetSupplierByIdAsync, and the dialog constructors
        // below receive that object.
        var supplier = await Service<ISupplierAppService>().GetSupplierByIdAsync((await NewSupplierAsync(Unique("Menuiserie Alpha"))).Id);

        var unpicked = Create<EditProjectSupplierViewModel>(project);
        // Saving with no supplier picked must raise the error flag; a throwaway Window is passed
        // as the command parameter.
        await unpicked.SaveButtonCommand.Execute(new Window());
        Assert.True(unpicked.ErrorMessageVisible);

        var link = Create<EditProjectSupplierViewModel>(project, supplier);
        await Until(() => link.SupplierList is not null);
        await link.SaveButtonCommand.Execute(new Window());
        // The link is polled for, then the dialog must show no error.
        await UntilAsync(() => LinkedAsync(project.Id, supplier.Id));
        Assert.False(link.ErrorMessageVisible);

        var again = Create<EditProjectSupplierViewModel>(project, supplier);
        await Until(() => again.SupplierList is not null);
        await again.SaveButtonCommand.Execute(new Window());
        // Linking the same supplier to the same project a second time only shows the error.
        await Until(() => again.ErrorMessageVisible);

        var unlink = Create<DeleteSupplierViewModel>(project.Id, supplier);
        await unlink.DeleteButtonCommand.Execute(new Window());
        Assert.False(await LinkedAsync(project.Id, supplier.Id));
    }

    // Ctrl+K finds a supplier by part of its name and opens its record; another module's link opens
    // it through the entity UI, and an unknown id opens nothing.
    [AvaloniaFact]
    public async Task Search_and_entity_links_open_the_supplier_record()
    {
        var master = await SignedIn.MasterAsync();
        var supplier = await NewSupplierAsync(Unique("Quincaillerie Kappa"));

        // The last eight characters, e.g. "pa 1b2c3" of "Quincaillerie Kappa 1b2c3", are a
        // fragment from inside the name, so the search must match part of a name.
        master.SearchVm.SearchText = supplier.CompanyName[^8..];
        await Until(() => master.SearchVm.FilteredSearchResults.Any(r => r.PageName == supplier.CompanyName));
        await master.SearchVm.SearchResultClickedCommand.Execute(master.SearchVm.FilteredSearchResults.First(r => r.PageName == supplier.CompanyName));
        // Clicking the result must route to the record of this very supplier.
        await Until(() => master.Router.GetCurrentViewModel() is SupplierOverviewViewModel record && record.Id == supplier.Id);

        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        // An id that matches no supplier yields null and opens no record.
        Assert.Null(await entityUi.OpenDetailAsync(new EntityRef("supplier", Guid.NewGuid())));
        object shown = null;
        // Opening from another module's link goes through a sliding panel; this handler records
        // the view model the panel shows.
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // The call is started without awaiting and awaited only after CloseCommand, so the
            // panel can be checked while it is open.
            var opening = entityUi.OpenDetailAsync(new EntityRef("supplier", supplier.Id));
            await Until(() => shown is SupplierOverviewViewModel);
            var panel = (SupplierOverviewViewModel)shown;
            Assert.Equal(supplier.CompanyName, (await LoadedAsync(panel)).Title);
            await panel.CloseCommand.Execute();
            await opening;
        }
        finally
        {
            // Detaching the handler keeps later panels from writing into shown.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    // The delete rules: a supplier on a project or with a purchase order is refused, with its reason;
    // a supplier with neither is deleted.
    [AvaloniaFact]
    public async Task A_supplier_with_a_project_or_an_order_cannot_be_deleted()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync(Unique("Résidence Oasis"));
        var onProject = await NewSupplierAsync(Unique("Électricité Beta"));
        var withOrder = await NewSupplierAsync(Unique("Peintures Gamma"));
        var free = await NewSupplierAsync(Unique("Vitrerie Delta"));
        await Service<ISupplierProjectAppService>().CreateAsync(new CreateSupplierProjectDto { SupplierId = onProject.Id, ProjectId = project.Id, Date = DateTime.Today });
        // A draft order, never sent, is enough to block deleting withOrder.
        await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = withOrder.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Peinture",
            Lines = [new PurchaseOrderLineDto { Designation = "Peinture acrylique", Quantity = 5, UnitPrice = 800m, VatRate = 19 }],
        });

        // The exception message is the resource key itself, not localized text.
        Assert.Equal("YouCannotDeleteThisSupplierBecauseOfProject",
            (await Assert.ThrowsAsync<AppException>(() => Service<ISupplierAppService>().DeleteAsync(onProject.Id))).Message);
        Assert.Equal("YouCannotDeleteThisSupplierBecauseOfPurchases",
            (await Assert.ThrowsAsync<AppException>(() => Service<ISupplierAppService>().DeleteAsync(withOrder.Id))).Message);
        await Service<ISupplierAppService>().DeleteAsync(free.Id);
        // The free supplier is gone while the refused one is kept.
        Assert.Null(await Service<ISupplierAppService>().GetByIdAsync(free.Id));
        Assert.NotNull(await Service<ISupplierAppService>().GetByIdAsync(onProject.Id));
    }

    // The list's delete, when removing the supplier's cash records fails on the server: the supplier
    // is kept and the busy indicator is cleared.
    [AvaloniaFact]
    public async Task A_delete_from_the_list_that_fails_keeps_the_supplier_and_clears_the_busy_indicator()
    {
        var master = await SignedIn.MasterAsync();
        var supplier = await NewSupplierAsync(Unique("Carrelage Epsilon"));
        var list = Create<SupplierListViewModel>(Answering<ICashierAppService>(_ => throw new AppException("ServerUnreachable")));
        await Until(() => list.IsLoaded);
        // The delete confirmation is answered by running its ConfirmCommand directly. Catch turns
        // the command's failure into one Unit, so the handler still reaches SetOutput.
        list.ShowDialogDelete.RegisterHandler(async interaction =>
        {
            await interaction.Input.ConfirmCommand.Execute().Catch(Observable.Return(Unit.Default));
            interaction.SetOutput(interaction.Input);
        });

        // DeleteSupplierCommand is cast to its concrete ReactiveCommand type so that it can be run
        // with a supplier argument.
        await ((ReactiveCommand<CytaVex.Suppliers.Dtos.GetSupplierDto, Unit>)list.DeleteSupplierCommand).Execute(new CytaVex.Suppliers.Dtos.GetSupplierDto { Id = supplier.Id });

        // After the failure the master's busy flag must come back to false, and the supplier must
        // still be stored.
        await Until(() => !master.IsBusyWithTask);
        Assert.NotNull(await Service<ISupplierAppService>().GetByIdAsync(supplier.Id));
    }

    /// <summary>Runs <paramref name="run"/> under a desktop main window whose save dialog answers <paramref name="saveAs"/>.</summary>
    internal static async Task OnDesktopAsync(string saveAs, Func<Task> run)
    {
        // The locator's binding members are left out of Avalonia's reference assemblies.
        ((dynamic)typeof(Avalonia.AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)).Bind<IStorageProviderFactory>().ToConstant((IStorageProviderFactory)new SaveDialog(saveAs));
        var app = Avalonia.Application.Current!;
        // The current lifetime is kept so finally can put it back after run.
        var before = app.ApplicationLifetime;
        var main = new Window();
        main.Show();
        // The headless start sets no lifetime and refuses one afterwards, so its field is set.
        var lifetime = typeof(Avalonia.Application).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Single(field => field.FieldType == typeof(IApplicationLifetime));
        // Replaces the lifetime with a classic desktop one whose MainWindow is the window just
        // shown.
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try { await run(); }
        finally
        {
            lifetime.SetValue(app, before);
            main.Close();
        }
    }

    /// <summary>
    /// Builds a storage provider that reports it can save. Its save picker returns a file whose
    /// name, path and write stream all point to the given path, and OpenWriteAsync creates or
    /// truncates that file at the moment it is called.
    /// </summary>
    private sealed class SaveDialog(string path) : IStorageProviderFactory
    {
        /// <summary>
        /// Every member not named answers null, which Answer turns into a default value or a
        /// completed task.
        /// </summary>
        public IStorageProvider CreateProvider(TopLevel topLevel) => Answering<IStorageProvider>(name => name switch
        {
            "get_CanSave" => true,
            "SaveFilePickerAsync" => Answering<IStorageFile>(member => member switch
            {
                "get_Name" => Path.GetFileName(path),
                "get_Path" => new Uri(path),
                "OpenWriteAsync" => File.Create(path),
                _ => null
            }),
            _ => null
        });
    }

    /// <summary>An Avalonia storage interface (which user code may not implement) answered member by member.</summary>
    private static T Answering<T>(Func<string, object> answer)
    {
        // DispatchProxy.Create returns an object implementing T whose calls all go to
        // Answer.Invoke; On is set right away, before any call can reach it.
        var proxy = System.Reflection.DispatchProxy.Create<T, Answer>();
        ((Answer)(object)proxy).On = answer;
        return proxy;
    }

    /// <summary>
    /// Answers each call by asking On with the method name, so property getters arrive as
    /// "get_CanSave", "get_Path" and so on.
    /// </summary>
    public class Answer : System.Reflection.DispatchProxy
    {
        internal Func<string, object> On;

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            var value = On(method.Name);
            var type = method.ReturnType;
            // Task<T> results are wrapped with Task.FromResult through reflection, because T is
            // known only at run time. For example, the SaveFilePickerAsync answer becomes a
            // finished Task<IStorageFile>.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, [value]);
            if (type == typeof(Task)) return Task.CompletedTask;
            // A null answer for a value type becomes its default, e.g. false for bool; void and
            // reference types get null.
            return value ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
        }
    }
}
