/*
 * Pairs a Status with a display brush, and reassigning either raises a change notification.
 */
using Avalonia.Media;
using cytaVex.Projects;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;

namespace cytaVex.apps.Models
{
    public class ApartmentChartModel : ReactiveObject
    {
        [Reactive] public Status Name { get; set; }
        [Reactive] public SolidColorBrush Color { get; set; }
    }
}
