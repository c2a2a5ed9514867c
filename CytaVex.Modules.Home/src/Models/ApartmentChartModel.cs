/*
 * Holds a project Status and the solid brush it is drawn with, both raising change notifications.
 */
namespace CytaVex.Modules.Home.Models;

using CytaVex.Projects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Media;

public class ApartmentChartModel : ReactiveObject
{
    [Reactive] public Status Name { get; set; }

    [Reactive] public SolidColorBrush Color { get; set; }
}
