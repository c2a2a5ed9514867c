/*
 * Seeds one sold apartment with its own type and facade, then checks two things on the home
 * overview's apartments chart: each bar is filled with the colour of the matching legend entry,
 * and the legend's status text is in the user's language. The view model is loaded first through
 * the shared sign-in and polling helpers. The view is then shown in a headless window for the text
 * check.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Home.ViewModels;
using CytaVex.Modules.Home.Views;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using LiveChartsCore.SkiaSharpView.Painting;
using static CytaVex.Modules.Agenda.Tests.AgendaJobTests;

namespace CytaVex.Modules.Agenda.Tests;

public class HomeChartColoursTests
{
    // The apartments chart draws its bars in its legend's theme colours
    [AvaloniaFact]
    public async Task The_apartments_chart_draws_its_bars_in_the_legend_colours()
    {
        var master = await SignedInAsync();
        // Each name ends in six hex characters of a fresh Guid, so every run adds a distinct type,
        // facade and project.
        var type = await ApplicationServiceProvider.CreatePerCallService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F3 " + Guid.NewGuid().ToString("N")[..6] });
        var facade = await ApplicationServiceProvider.CreatePerCallService<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Est " + Guid.NewGuid().ToString("N")[..6] });
        await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Les Cèdres " + Guid.NewGuid().ToString("N")[..6],
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "C", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                // A single apartment with status Sold gives the chart at least one status to draw.
                // It also gives the legend the "Sold" label that is read back below.
                Name = "1", Apartments = [new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto { Name = "C101", Size = 80, Price = 900, Status = Status.Sold, ApartmentModes = [], ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id }]
            }] }]
        });

        var overview = New<OverviewWidgetViewModel>(master);
        await Until(() => overview.HomeStats?.ApartmentsStats.ApartmentsChartSeries != null);
        var chart = overview.HomeStats.ApartmentsStats;
        // Both sides are packed 32-bit colours compared in order, so the legend's first entry must
        // match the first row series' solid fill, and so on. A series whose Fill is not a
        // SolidColorPaint fails the cast.
        Assert.Equal(chart.Apartments.Select(a => a.Color.Color.ToUInt32()),
            chart.ApartmentsChartSeries.Select(s => (uint)((SolidColorPaint)((LiveChartsCore.SkiaSharpView.RowSeries<double>)s).Fill).Color));
        // No legend entry may be plain gray.
        Assert.DoesNotContain(chart.Apartments, a => a.Color.Color == Avalonia.Media.Colors.Gray);
        // The legend names each status in the user's language.
        var window = new Window { Content = new OverviewWidgetView { DataContext = overview } };
        window.Show();
        // Running the dispatcher's queued jobs lets the headless window bind and lay out before
        // its text blocks are searched.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == LanguageLocalizer.Instance["Sold"]);
        window.Close();
    }
}
