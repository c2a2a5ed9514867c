/*
 * Rotates through a fixed list of four banners. The first banner is selected at construction, a
 * ten-second timer moves the selection forward in a cycle, and the select command lets the view
 * pick a banner directly. Both paths set SelectedSlidingBanner and then call ChangeSelection,
 * which keeps each banner's IsSelected flag in step with the selection. The timer subscription is
 * held in a CompositeDisposable that Dispose releases.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Threading;
using CytaVex.Apps.Models;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.ViewModels;

public class SlidingBannersViewModel : ViewModelBase, IDisposable
{
    private readonly CompositeDisposable _disposables = new();
    
    public SlidingBannersViewModel()
    {
        SlidingBannersList = new ObservableCollection<SlidingBanner>
        {
            new()
            {
                Title = "ControlyourEmployees",
                Description = "ControlyourEmployeesDescription",
            },
            new()
            {
                Title = "SimplifyPropertyManagement",
                Description = "SimplifyPropertyManagementDescription",
            },
            new()
            {
                Title = "BoostFinancialAccuracy",
                Description = "BoostFinancialAccuracyDescription",
            },
            new()
            {
                Title = "OptimizeSalesandLeasing",
                Description = "OptimizeSalesandLeasingDescription",
            },
        };
        
        // The selection has to be set before ChangeSelection, which compares every banner against
        // it.
        SelectedSlidingBanner = SlidingBannersList[0];
        
        ChangeSelection();
        
        // A manual pick does not restart the timer, so the next automatic step can follow a click
        // after less than ten seconds.
        SelectSlidingBannerCommand = ReactiveCommand.CreateFromTask(async (SlidingBanner banner) =>
        {
            SelectedSlidingBanner = banner;
            
            ChangeSelection();
            
        });
        
        StartAutoSliding();
    }

    [Reactive]
    public ObservableCollection<SlidingBanner> SlidingBannersList { get; set; } 
    [Reactive]
    public SlidingBanner SelectedSlidingBanner { get; set; } 
    [Reactive]
    public ReactiveCommand<SlidingBanner, Unit> SelectSlidingBannerCommand { get; set; }

    public void Dispose()
    {
        // Disposing stops the interval timer, which otherwise keeps advancing the banners.
        _disposables.Dispose();
    }

    private void StartAutoSliding()
    {
        // Observable.Interval ticks off the UI thread, which is why ChangeToNextBanner marshals
        // its work through the dispatcher.
        var timerDisposable = Observable.Interval(TimeSpan.FromSeconds(10))
            .Subscribe(_ => ChangeToNextBanner());

        timerDisposable.DisposeWith(_disposables);
    }

    private  void ChangeToNextBanner()
    {
        _ = Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Wraps around: with four banners and index 3 selected, (3 + 1) % 4 = 0 returns to the
            // first. A selection not in the list gives IndexOf -1, so the next index is 0.
            var currentIndex = SlidingBannersList.IndexOf(SelectedSlidingBanner);
            
            var nextIndex = (currentIndex + 1) % SlidingBannersList.Count;
            
            SelectedSlidingBanner = SlidingBannersList[nextIndex];
            
            ChangeSelection();
        });
    }

    private void ChangeSelection()
    {
        foreach (var banner in SlidingBannersList)
        {
            // Uses reference equality, so exactly one banner is flagged whenever the selection is
            // one of the list's own items.
            banner.IsSelected = banner == SelectedSlidingBanner;
        }
    }
}
