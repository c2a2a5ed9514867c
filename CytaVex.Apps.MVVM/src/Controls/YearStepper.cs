/*
 * A templated control that only carries values for its template: the year to show and the two
 * commands behind its arrows. The control holds no stepping logic, so whoever binds
 * PreviousCommand and NextCommand must also update Year.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace CytaVex.Apps.MVVM.Controls;

/// <summary>"‹ 2025 ›": the year shown with the commands to the previous and next year.</summary>
public class YearStepper : TemplatedControl
{
    /// <summary>
    /// Registered with no default value, so Year reads 0 until something sets or binds it.
    /// </summary>
    public static readonly StyledProperty<int> YearProperty =
        AvaloniaProperty.Register<YearStepper, int>(nameof(Year));

    public static readonly StyledProperty<ICommand> PreviousCommandProperty =
        AvaloniaProperty.Register<YearStepper, ICommand>(nameof(PreviousCommand));

    public static readonly StyledProperty<ICommand> NextCommandProperty =
        AvaloniaProperty.Register<YearStepper, ICommand>(nameof(NextCommand));

    public int Year
    {
        get => GetValue(YearProperty);
        set => SetValue(YearProperty, value);
    }

    public ICommand PreviousCommand
    {
        get => GetValue(PreviousCommandProperty);
        set => SetValue(PreviousCommandProperty, value);
    }

    public ICommand NextCommand
    {
        get => GetValue(NextCommandProperty);
        set => SetValue(NextCommandProperty, value);
    }
}
