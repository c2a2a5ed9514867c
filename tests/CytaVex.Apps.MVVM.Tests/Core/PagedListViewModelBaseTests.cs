/*
 * Drives the paged list base through a small subclass that records every page request and can be
 * made to throw. The base calls LoadPageAsync for each page, the subclass reports totals back
 * through UpdatePagingTotals, and the tests read the pager state, commands and texts the base
 * derives from them. The constructor's BeginLoading call runs the first load, so a new instance is
 * already on page 1.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Lists;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// The list base loads one page at a time, moves between pages, goes back to page 1 on a new
/// sort, and shows a load failure until a retry succeeds.
/// </summary>
public class PagedListViewModelBaseTests
{
    /// <summary>A list screen as the modules write them: 25 rows served a page at a time.</summary>
    private sealed class RowsViewModel : PagedListViewModelBase
    {
        public const int RowCount = 25;

        public RowsViewModel()
        {
            // Name is the default sort column, so the first request expects ListSort("Name",
            // false).
            Columns = new ListColumnSet("Rows", "Name", false,
                new ColumnOption("Name", "Name", true, true, true),
                new ColumnOption("Amount", "Amount", true, false, true));
            BeginLoading();
        }

        public List<(int Skip, int Take, ListSort Sort)> Requests { get; } = [];

        public int FailuresLeft { get; set; }

        protected override Task LoadPageAsync()
        {
            // Every call is logged before any failure, so a failed attempt still appears in
            // Requests.
            Requests.Add((PageSkipCount, PageSize, CurrentSort));
            if (FailuresLeft > 0)
            {
                FailuresLeft--;
                throw new InvalidOperationException("database unreachable");
            }

            // A page holds whatever rows remain, capped at the page size: skip 20 with 25 rows
            // gives min(10, 5) = 5, the "Showing 5 of 25" of the last page.
            UpdatePagingTotals(RowCount, Math.Min(PageSize, RowCount - PageSkipCount));
            return Task.CompletedTask;
        }
    }

    [AvaloniaFact]
    public async Task Pages_are_loaded_one_at_a_time_and_the_pager_stops_at_the_ends()
    {
        LanguageLocalizer.Instance.LoadLanguage("en");
        var list = new RowsViewModel();

        Assert.True(list.IsLoaded);
        Assert.Equal((0, 10, new ListSort("Name", false)), list.Requests.Single());
        // 25 rows at a page size of 10 round up to 3 pages.
        Assert.Equal(3, list.TotalPages);
        Assert.Equal("Showing 10 of 25 results", list.TotalItems);
        Assert.False(await list.PreviousPageCommand.CanExecute.FirstAsync());

        await list.NextPageCommand.Execute();
        await list.NextPageCommand.Execute();

        // Two forward moves from page 1 reach page 3, whose request skips (3 − 1) × 10 = 20 rows,
        // and the next command is then disabled.
        Assert.Equal(3, list.CurrentPage);
        Assert.Equal(20, list.Requests[^1].Skip);
        Assert.Equal("3 / 3", list.PaginationText);
        Assert.Equal("Showing 5 of 25 results", list.TotalItems);
        Assert.False(await list.NextPageCommand.CanExecute.FirstAsync());
    }

    [AvaloniaFact]
    public async Task A_new_sort_reloads_from_the_first_page()
    {
        var list = new RowsViewModel();
        await list.NextPageCommand.Execute();

        // Picking the same column a second time flips its direction to true, and the sort change
        // sends the list back to page 1.
        list.Columns.SortBy("Amount");
        list.Columns.SortBy("Amount");

        Assert.Equal(1, list.CurrentPage);
        Assert.Equal((0, 10, new ListSort("Amount", true)), list.Requests[^1]);
        Assert.Equal(new ListSort("Amount", true), list.CurrentSort);
    }

    [AvaloniaFact]
    public async Task A_failed_load_shows_its_error_until_a_retry_succeeds()
    {
        LanguageLocalizer.Instance.LoadLanguage("en");
        // The initializer sets FailuresLeft after the constructor's load has run, so only the
        // reload below fails.
        var list = new RowsViewModel { FailuresLeft = 1 };
        list.CurrentPage = 1;

        await list.ReloadCommand.Execute();

        // IsLoaded stays true after the failure, and the error text is the localized LoadFailed
        // entry.
        Assert.True(list.IsLoaded);
        Assert.Equal(LanguageLocalizer.Instance["LoadFailed"], list.LoadErrorText);
        Assert.True(list.HasLoadError);

        // The second reload finds FailuresLeft at zero, succeeds and clears the error.
        await list.ReloadCommand.Execute();

        Assert.Null(list.LoadErrorText);
        Assert.Equal(3, list.TotalPages);
    }
}
