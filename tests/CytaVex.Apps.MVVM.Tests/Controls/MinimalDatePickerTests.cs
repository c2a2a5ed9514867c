/*
 * Tests MinimalDatePicker, a CalendarDatePicker, on the two ways a date reaches it. The first is a
 * two-way binding whose source is DateTimeOffset? while the picker works in DateTime. The second
 * is text typed into its inner TextBox, read in the format of the loaded language. Both tests show
 * a window so the template exists, and they close it at the end.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The date field takes the date in the type its screen binds, both ways.</summary>
public class MinimalDatePickerTests
{
    /// <summary>
    /// A view model holding the date as DateTimeOffset?, the type the goods receipt binds.
    /// RaiseAndSetIfChanged raises the change notification that lets the two-way binding work.
    /// </summary>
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

        // The offset value shows as the plain date 14 March 2026, and no validation error reports
        // a type mismatch.
        Assert.Equal(new DateTime(2026, 3, 14), ((CalendarDatePicker)picker).SelectedDate);
        Assert.Empty(DataValidationErrors.GetErrors(picker) ?? []);

        // The user picks another day in the calendar.
        ((CalendarDatePicker)picker).SelectedDate = new DateTime(2026, 4, 2);
        // The picked date comes back to the DateTimeOffset source. Only its Date part is compared,
        // so the offset does not matter.
        Assert.Equal(new DateTime(2026, 4, 2), receipt.Date?.Date);
        window.Close();
    }

    [AvaloniaFact]
    public void The_date_shows_and_is_typed_as_the_language_writes_it()
    {
        LanguageLocalizer.Instance.LoadLanguage("fr");
        // French is loaded before the picker is created, so the date is formatted day first.
        var picker = new MinimalDatePicker { SelectedDate = new DateTime(2026, 12, 14) };
        var next = new TextBox();
        var window = new Window { Content = new StackPanel { Children = { picker, next } } };
        try
        {
            window.Show();
            // RunJobs drains the dispatcher so the template is applied and the single inner
            // TextBox can be found.
            Dispatcher.UIThread.RunJobs();
            var box = picker.GetVisualDescendants().OfType<TextBox>().Single();
            Assert.Equal("14/12/2026", box.Text);

            // The user types 2 January 2027 the French way and leaves the field.
            box.Focus();
            box.SelectAll();
            // "2/1/2027" reads day first in French as 2 January 2027. Moving focus to the next box
            // commits the typed text.
            window.KeyTextInput("2/1/2027");
            next.Focus();
            Assert.Equal(new DateTime(2027, 1, 2), ((CalendarDatePicker)picker).SelectedDate);
        }
        finally
        {
            window.Close();
            LanguageLocalizer.Instance.LoadLanguage("en");
        }
    }
}
