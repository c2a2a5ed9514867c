using Avalonia;

namespace CytaVex.Modules.Promotions.Views;

/// <summary>
/// Barre de progression type timeline.
/// </summary>
public partial class TimelineIndicatorRPB : CustomControlBase
{
    /// <summary>
    /// Custom control.
    /// </summary>
    public TimelineIndicatorRPB()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Starts at step 1. The XAML compares Step with each of the indices 0 to 8, and the width
    /// converter also receives the step count from the ancestor's data context.
    /// </summary>
    private int _step = 1;

    /// <summary>
    /// Etape active (0 a 8).
    /// </summary>
    public int Step
    {
        get => _step;
        set => SetAndRaise(StepProperty, ref _step, value);
    }

    /// <summary>
    /// Propriete <see cref="Step" />.
    /// </summary>
    public static readonly DirectProperty<TimelineIndicatorRPB, int> StepProperty =
        AvaloniaProperty.RegisterDirect<TimelineIndicatorRPB, int>(nameof(Step), o => o.Step, (o, v) => o.Step = v, defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);
}
