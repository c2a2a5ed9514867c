using cytaVex.apps.MVVM.Services.Application;
using cytaVex.Repositories.Authentication.Dto;
using cytaVex.apps.MVVM.Services.Data;
using cytaVex.apps.MVVM.ViewModels;
using Abp.Application.Services.Dto;
using cytaVex.Settings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Windows.Input;

namespace cytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels
{
    /// <summary>
    /// Shows one page of audit logs at a time and keeps the page counter, total and navigation
    /// flags in step with what the service returns.
    /// </summary>
    public class LogsViewModel : ViewModelBase
    {
        [Reactive]
        public ObservableCollection<GetAuditLogDto> GetAuditLogs { get; set; }
        [Reactive]
        public int CurrentPage { get; set; } // Tracks the current page

        [Reactive]
        public int TotalPages { get; set; } // Stores the total number of pages

        [Reactive]
        public bool CanGoToNextPage { get; set; } // Determines if the "Next" button is enabled

        [Reactive]
        public int OverAllCount { get; set; } // Stores the total number of logs

        [Reactive]
        public string PaginationText { get; set; }

        [Reactive]
        public bool CanGoToPreviousPage { get; set; }

        public ICommand NextPageCommand { get; }

        public ICommand PreviousPageCommand { get; }



        public LogsViewModel()
        {
            CurrentPage = 1;

            NextPageCommand = ReactiveCommand.CreateFromTask(NextPage);

            PreviousPageCommand = ReactiveCommand.CreateFromTask(PreviousPage);

            // Recomputes the navigation flags and the "N of M" text whenever the page or the page
            // count changes; before the first load this reads "1 of 0".
            this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages).Subscribe(_ =>
            {
                ServiceNotifications.Instance.RaiseIsBusyWithTask(true);

                UpdatePageNavigationStatus();
                PaginationText = $"{CurrentPage} of {TotalPages}";

                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);

            });
            // Changing the page reloads the logs; this also fires once on subscription, so the
            // first page loads as soon as the view model is built.
            this.WhenAnyValue(x => x.CurrentPage).Subscribe(async _ =>
            {
                try
                {
                    await LoadAuditLogs();
                }
                catch (Exception)
                {
                    // Already logged in LoadAuditLogs.
                }
            });

        }
        public async Task LoadAuditLogs()
        {
            try
            {
                var page = CurrentPage;

                // Initialize the collection
                GetAuditLogs = new ObservableCollection<GetAuditLogDto>();

                // Create the DTO for paginated search
                var input = new PagedLogsResultRequestDto
                {
                    MaxResultCount = PageSize,
                    SkipCount = (page - 1) * PageSize,

                };

                // Fetch logs from the service
                var result = await ApplicationServiceProvider.UserAppService.GetAllLogsAsync(input);

                // A newer page was requested while this one loaded; its load fills the view.
                if (page != CurrentPage)
                {
                    return;
                }

                // Fill the collection with the fetched logs
                if (result.TotalCount > 0 )
                {
                    GetAuditLogs.Clear();
                    foreach (var log in result.Items)
                    {
                        GetAuditLogs.Add(log);

                    }

                    // Update pagination logic
                    OverAllCount = result.TotalCount;
                    // Rounds up so a partial last page still counts, e.g. 45 logs with a page size
                    // of 20 give 3 pages.
                    TotalPages = (int)Math.Ceiling((double)OverAllCount / PageSize);
                }
                else
                {

                    // No logs found: clear the collection
                    GetAuditLogs.Clear();
                    OverAllCount = 0;
                    // With no logs both flags end up false, since page 1 is neither below 0 nor
                    // above 1.
                    TotalPages = 0;
                }

                // Runs again here because TotalPages may not have changed, and then the
                // subscription above would not fire.
                UpdatePageNavigationStatus();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading logs: {ex.Message}");
                // The subscription lambda catches the rethrown error, since it is logged here.
                throw; // Rethrow for upstream handling
            }
        }

        private void UpdatePageNavigationStatus()
        {
            CanGoToNextPage = CurrentPage < TotalPages;
            CanGoToPreviousPage = CurrentPage > 1;
        }
        /// <summary>
        /// Guarded by the flag rather than by the command's CanExecute, so the button stays
        /// clickable and the click does nothing at the last page.
        /// </summary>
        private async Task NextPage()
        {
            if (CanGoToNextPage)
            {
                CurrentPage++;
                
            }
        }

        private async Task PreviousPage()
        {
            if (CanGoToPreviousPage)
            {
                CurrentPage--;
            }
        }
    }
}
