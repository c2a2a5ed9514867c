using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Settings.ViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.Banks;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;

namespace CytaVex.Modules.Settings.Tests;

/// <summary>What the settings lists say about the rows they hold.</summary>
public class SettingsListStateTests : IDisposable
{
    private IServiceScope _scope;
    private IServiceProvider Services => (_scope ??= ShellSession.Services.CreateScope()).ServiceProvider;
    public void Dispose() => _scope?.Dispose();

    private async Task<T> OpenAsync<T>() where T : LazyLoadedViewModelBase
    {
        var vm = ActivatorUtilities.CreateInstance<T>(Services);
        for (var i = 0; i < 500 && !vm.IsLoaded; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(10);
        }
        Assert.True(vm.IsLoaded);
        return vm;
    }

    // A new bank counts its documents in a sentence; the users list, the journal (which records the
    // bank) and the decision history hide their empty message exactly when they hold rows.
    [AvaloniaFact]
    public async Task A_new_bank_reads_its_document_count_and_the_lists_show_their_rows_without_the_empty_message()
    {
        await SignedIn.MasterAsync();
        var banks = await OpenAsync<BanksTabViewModel>();
        var name = "Banque " + Guid.NewGuid().ToString("N")[..6];
        banks.NewBankName = name;
        await banks.AddCommand.Execute();
        var bank = banks.Banks.Single(b => b.Name == name);
        Assert.Equal(bank.DocumentCount + " documents", bank.DocumentCountText);

        Assert.True((await OpenAsync<UserTabViewModel>()).HasAnyResult);
        var journal = await OpenAsync<LogsViewModel>();
        Assert.True(journal.HasAnyResult);
        Assert.DoesNotContain(journal.Items.Where(row => row.IsEntityChange), row => row.Title.StartsWith(LanguageLocalizer.Instance.Language + ":"));
        var approvals = await OpenAsync<ApprovalsViewModel>();
        for (var i = 0; i < 40; i++) // the approvals page marks itself loaded before its reads end
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.Equal(approvals.Decided.Count > 0, approvals.HasAnyResult);
    }
}
