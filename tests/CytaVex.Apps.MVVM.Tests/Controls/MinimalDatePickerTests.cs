using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Controls;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The date field takes the date in the type its screen binds, both ways.</summary>
public class MinimalDatePickerTests
{
    private sealed class Receipt : ReactiveObject
    {
        private DateTimeOffset? _date;
        public DateTimeOffset? Date { get => _date; set => this.RaiseAndSetIfChanged(ref _date, value); }
    }

    [AvaloniaFact]
    public void A_DateTimeOffset_bound_as_the_goods_receipt_binds_it_shows_and_comes_back_picked()
    {
        var receipt = new Receipt { Date = new DateTimeOffset(2026, 3, 14, 0, 0, 0, TimeSpan.FromHours(1)) };
        var picker = new MinimalDatePicker { DataContext = receipt };
        picker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding(nameof(Receipt.Date)) { Mode = BindingMode.TwoWay });
        var window = new Window { Content = picker };
        window.Show();

        Assert.Equal(new DateTime(2026, 3, 14), ((CalendarDatePicker)picker).SelectedDate);
        Assert.Empty(DataValidationErrors.GetErrors(picker) ?? []);

        // The user picks another day in the calendar.
        ((CalendarDatePicker)picker).SelectedDate = new DateTime(2026, 4, 2);
        Assert.Equal(new DateTime(2026, 4, 2), receipt.Date?.Date);
        window.Close();
    }
}
