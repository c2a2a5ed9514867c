using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Controls.Templates;
#if PLATFORM_UI
using Platform.Core.Abstractions;
using Platform.UI;
#endif
using ReactiveUI;
#if PLATFORM_UI
using CytaVex.Modules.Accounting.Reports;
#endif
using CytaVex.Modules.Accounting.ViewModels;

namespace CytaVex.Modules.Accounting.Views;

public partial class VatDeclarationPage : ReactiveUserControl<VatDeclarationViewModel>
{
    public VatDeclarationPage()
    {
        InitializeComponent();

        // The cells the markup leaves empty take the page's code-built parts.
        Cell(G50Grid, 0, BuildRateText);
        Cell(G50Grid, 2, BuildTaxText);
        Cell(MonthsGrid, 0, BuildMonthTitle);
        Cell(MonthsGrid, 3, BuildPayableText);
        Cell(MonthsGrid, 4, BuildPayableChip);

#if PLATFORM_UI // another version's chrome, period form and document preview (Platform.UI, Platform.Core), which the program does not have
        // Runs once from the constructor rather than on each activation, so handlers are never
        // attached twice. They read ViewModel through ?. because it may not be set yet.
        WireChrome();

        this.WhenActivated(d =>
        {
            // Without a view model, nothing is subscribed for this activation.
            if (ViewModel is null) return;

            d(ViewModel.WhenAnyValue(vm => vm.Periods).Subscribe(_ => RenderPeriods()));
            d(ViewModel.WhenAnyValue(vm => vm.ShowForm).Subscribe(_ =>
            {
                if (FormBackdrop is not null)
                    FormBackdrop.IsVisible = ViewModel.ShowForm;
                RenderPeriods();
            }));
            EventHandler<RoutedEventArgs> exportJson = async (_, __) =>
                await Task.Run(() => PdfPreviewWindow.ShowJsonAsync(
                    ViewModel.ExportJson(), "MwSt-Abrechnung", this.GetVisualRoot() as Window));
            ExportJsonButton.Click += exportJson;
            d(Disposable.Create(() => ExportJsonButton.Click -= exportJson));

            DataContext = ViewModel;
        });
#endif
    }

    private static void Cell(DataGrid grid, int column, Func<Control> build) =>
        ((DataGridTemplateColumn)grid.Columns[column]).CellTemplate = new FuncDataTemplate<object>((_, _) => build());

#if PLATFORM_UI
    private void WireChrome()
    {
        if (BackButton is not null)
        {
            BackButton.Click += (_, __) =>
                AppNavigation.RequestBack(this.GetVisualRoot() as Window);
        }

        if (CloseButton is not null)
        {
            CloseButton.Click += (_, __) =>
                AppNavigation.Navigate(new TaxReportsMenuPage(), this.GetVisualRoot() as Window);
        }

        if (FormCancelButton is not null) FormCancelButton.Click += (_, __) => ViewModel?.Cancel();
        // Tapping outside the form cancels it, the same as the cancel button.
        if (FormBackdrop is not null)     FormBackdrop.Tapped    += (_, __) => ViewModel?.Cancel();

        if (FormConfirmButton is not null)
        {
            FormConfirmButton.Click += (_, __) =>
            {
                ViewModel?.Confirm();
                // Confirm can leave the form open; the page moves on to projection only once the
                // form has closed.
                if (ViewModel is not null && !ViewModel.ShowForm)
                    Navigate(project: true);
            };
        }

        if (GenerateButton is not null) GenerateButton.Click += GenerateClick;
    }

    private async void GenerateClick(object? sender, RoutedEventArgs e)
    {
        // A document already generated or opened is previewed as it is; nothing is rebuilt.
        if (ViewModel?.PendingGeneration is not null || ViewModel?.ExistingView is not null)
        {
            Navigate(project: false);
            return;
        }

        // Input comes from the pending form first, then from the form controls, and falls back to
        // an empty input.
        var input = ViewModel?.PendingForm ?? BuildFormFromControls() ?? VatDeclarationDocument.FormInput.Empty();
        var doc = await Task.Run(() => BuildDocument(input));

        ViewModel.PendingGeneration = doc;
        doc.Subtitle = GetPeriodSubtitle();

        if (DocumentImage is not null)
            DocumentImage.Source = await Task.Run(() => doc.RenderBitmapAsync());

        Navigate(project: false);
    }

    private void Navigate(bool project)
    {
        // The pending document's date wins over the existing view's date. The label stays empty
        // when there is neither.
        var dateLabel = ViewModel?.PendingGeneration?.Date.ToString("dd.MM.yyyy")
                     ?? ViewModel?.ExistingView?.Date.ToString("dd.MM.yyyy")
                     ?? "";
        var header = new DocumentNavHeader(PeriodLabel.Text ?? "MwSt-Abrechnung", dateLabel);
        AppNavigation.Navigate(
            new DocumentPreviewPage(
                topTitle: "MwSt-Abrechnung",
                topSubtitle: PeriodLabel.Text ?? "",
                action: project ? DocumentPreviewAction.Project : DocumentPreviewAction.Print,
                navHeader: header
            ),
            this.GetVisualRoot() as Window);
    }

    private string GetPeriodSubtitle()
    {
        var p = ViewModel?.PendingGeneration?.Period;
        if (p is null) return ViewModel?.ExistingView?.PeriodLabel ?? "";
        // The quarter number comes from the start month: month 8 gives (8 - 1) / 3 + 1 = 3, so
        // "Q3".
        return p.Kind switch
        {
            VatPeriodKind.Month => $"Periode · {p.Start:MM.yyyy}",
            VatPeriodKind.Quarter => $"Periode · Q{(p.Start.Month - 1) / 3 + 1}/{p.Start.Year}",
            VatPeriodKind.Year => $"Periode · {p.Start.Year}",
            _ => ""
        };
    }
#endif

    private Control BuildRateText()
    {
        var text = new TextBlock { FontWeight = FontWeight.SemiBold };
        text.Bind(TextBlock.TextProperty, new Binding("RateText"));
        return text;
    }

    private Control BuildTaxText()
    {
        var text = new TextBlock { FontWeight = FontWeight.SemiBold };
        text.Bind(TextBlock.TextProperty, new Binding("TaxText"));
        return text;
    }

    private Control BuildMonthTitle()
    {
        var text = new TextBlock();
        text.Classes.Add("RowTitle");
        text.Bind(TextBlock.TextProperty, new Binding("MonthName"));
        return text;
    }

    private Control BuildPayableText()
    {
        var text = new TextBlock();
        text.Classes.Add("BodyStrong");
        text.Bind(TextBlock.TextProperty, new Binding("Payable")
        {
            Converter = this.FindResource("CurrencyConverter") as IValueConverter
        });
        return text;
    }

    private Control BuildPayableChip()
    {
        var chip = new Border { HorizontalAlignment = HorizontalAlignment.Left };
        chip.Classes.Add("Chip");
        // The "!" negates IsEmpty, so empty rows show no chip.
        chip.Bind(Visual.IsVisibleProperty, new Binding("!IsEmpty"));
        chip.Bind(Border.BackgroundProperty, new Binding("PayableBgKey")
        {
            Converter = this.FindResource("KeyToBrush") as IValueConverter
        });

        var label = new TextBlock();
        label.Bind(TextBlock.ForegroundProperty, new Binding("PayableFgKey")
        {
            Converter = this.FindResource("KeyToBrush") as IValueConverter
        });
        label.Bind(TextBlock.TextProperty, new Binding("PayableLabel"));
        chip.Child = label;

        return chip;
    }
}
