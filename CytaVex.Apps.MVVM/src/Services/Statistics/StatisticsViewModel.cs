/*
 * Lazily created singleton whose OnStatisticsUpdateEvent raises StatisticsUpdateEvent with the
 * given arguments; StatisticsService subscribes to it, and with no subscriber the call does
 * nothing.
 */
using System;

namespace CytaVex.Apps.MVVM.Services.Statistics
{
    public  sealed class StatisticsViewModel
    {
        public event EventHandler<StatisticsEvent> StatisticsUpdateEvent;
        public void OnStatisticsUpdateEvent(StatisticsEvent e) =>
            StatisticsUpdateEvent?.Invoke(this, e);
        public static StatisticsViewModel Instance => _instance.Value;

        private static readonly Lazy<StatisticsViewModel> _instance = new(() => new StatisticsViewModel());
    }
}
