/*
 * Keeps a fixed list of four banners and exactly one selected banner, changed either by
 * SelectSlidingBannerCommand or automatically every ten seconds. Each change goes through
 * ChangeSelection, which copies the selection into each banner's IsSelected flag. Setting
 * SelectedSlidingBanner alone does not update those flags.
 */
using cytaVex.apps.Models;
using cytaVex.apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Avalonia.Threading;

namespace cytaVex.apps.ViewModels;

public class SlidingBannersViewModel : ViewModelBase
{
    #region Properties
    [Reactive]
    public ObservableCollection<SlidingBanner> SlidingBannersList { get; set; }

    [Reactive]
    public SlidingBanner SelectedSlidingBanner { get; set; }

    [Reactive]
    public ReactiveCommand<SlidingBanner, System.Reactive.Unit> SelectSlidingBannerCommand { get; set; }

    #endregion

    public SlidingBannersViewModel()
    {
        SlidingBannersList = new ObservableCollection<SlidingBanner>
        {
            new SlidingBanner
            {
                Title = "ControlyourEmployees",
                Description = "ControlyourEmployeesDescription"
            },
            new SlidingBanner
            {
                Title = "SimplifyPropertyManagement",
                Description = "SimplifyPropertyManagementDescription"
            },
            new SlidingBanner
            {
                Title = "BoostFinancialAccuracy",
                Description = "BoostFinancialAccuracyDescription"
            },
            new SlidingBanner
            {
                Title = "OptimizeSalesandLeasing",
                Description = "OptimizeSalesandLeasingDescription"
            }
        };

        // ChangeSelection must follow each assignment; otherwise no banner's IsSelected flag
        // matches the selection.
        SelectedSlidingBanner = SlidingBannersList[0];
        ChangeSelection();

        SelectSlidingBannerCommand = ReactiveCommand.CreateFromTask<SlidingBanner>(async banner =>
        {
            SelectedSlidingBanner = banner;
            ChangeSelection();
        });

        StartAutoSliding();
    }

    #region Methods

    private void StartAutoSliding()
    {
        // Observable.Interval ticks on a background scheduler thread, so ChangeToNextBanner moves
        // its work onto the UI thread before touching the list.
        Observable.Interval(TimeSpan.FromSeconds(10))
            .Subscribe(_ => ChangeToNextBanner());
    }

    private void ChangeToNextBanner()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            var currentIndex = SlidingBannersList.IndexOf(SelectedSlidingBanner);
            // The index wraps around the list. For example, with four banners, index 3 gives (3 +
            // 1) % 4 = 0, back to the first. A banner not in the list gives -1, which leads to
            // index 0.
            var nextIndex = (currentIndex + 1) % SlidingBannersList.Count;
            SelectedSlidingBanner = SlidingBannersList[nextIndex];
            ChangeSelection();
        });
    }

    private void ChangeSelection()
    {
        foreach (var banner in SlidingBannersList)
        {
            // Only the banner equal to SelectedSlidingBanner is marked true; all the others are
            // reset to false.
            banner.IsSelected = banner == SelectedSlidingBanner;
        }
    }

    #endregion
}
