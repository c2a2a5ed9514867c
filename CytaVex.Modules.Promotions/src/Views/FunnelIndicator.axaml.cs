/*
 * Draws a funnel indicator that sets a slider level and colours from cost and price values, and
 * writes percentages under the slider. A static constructor hooks changes of Value,
 * ExecutiveValue, NegotiationValue, AvailableValue and ProjectName so that each change reruns
 * DrawDiagrams. The constructor loads the XAML, binds the control to itself, looks up its named
 * parts and draws once. DrawDiagrams first checks whether the values are consistent, then sets the
 * slider level, picks a normal or a warning colour set, and formats the value text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CytaVex.Domain.Models.Promotions;

namespace CytaVex.Modules.Promotions.Views;

/// <summary>
/// Widget de funnel : slider + diagrammes.
/// </summary>
public partial class FunnelIndicator : UserControl
{
    /// <summary>
    /// Subtracted from the 0–10 scale before halving, so a zero ratio gives level (10 - 2) / 2 = 4,
    /// the upper end of the accepted range.
    /// </summary>
    private const double LIMIT_DEVIATION = 2;

    /// <summary>
    /// Named parts found in the constructor; FindControl can leave any of them null, and
    /// DrawDiagrams returns early when the slider or the border is missing.
    /// </summary>
    private Border? _canevas;
    private SliderUserControl? _slider;
    private TextBlock? _tbValue;
    private TextBlock? _tbProjectName;
    private TextBlock? _emptyValue;

    static FunnelIndicator()
    {
        // Each of these property changes redraws the whole indicator through the same handler,
        // which is registered once for the class and runs for each instance.
        ValueProperty.Changed.AddClassHandler<FunnelIndicator>((x, _) => x.OnValueChanged());
        ExecutiveValueProperty.Changed.AddClassHandler<FunnelIndicator>((x, _) => x.OnValueChanged());
        NegotiationValueProperty.Changed.AddClassHandler<FunnelIndicator>((x, _) => x.OnValueChanged());
        AvailableValueProperty.Changed.AddClassHandler<FunnelIndicator>((x, _) => x.OnValueChanged());
        ProjectNameProperty.Changed.AddClassHandler<FunnelIndicator>((x, _) => x.OnValueChanged());
    }

    public FunnelIndicator()
    {
        AvaloniaXamlLoader.Load(this);
        // Pointing DataContext at the control itself lets its XAML bind directly to the control's
        // own properties.
        DataContext = this;
        _canevas = this.FindControl<Border>("Canevas");
        _slider = this.FindControl<SliderUserControl>("SliderValue");
        _tbValue = this.FindControl<TextBlock>("TbValue");
        _tbProjectName = this.FindControl<TextBlock>("TbProjectName");
        _emptyValue = this.FindControl<TextBlock>("EmptyValue");
        // The first draw runs with every value at zero, so it takes the warning path because
        // ExecutiveValue is 0.
        DrawDiagrams();
    }

    private double _value;

    /// <summary>
    /// Value for the prediction slider.
    /// </summary>
    public double Value
    {
        get => _value;
        set => SetAndRaise(ValueProperty, ref _value, value);
    }

    /// <summary>
    /// Property definition for <see cref="Value" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, double> ValueProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, double>(nameof(Value), o => o.Value, defaultBindingMode: BindingMode.TwoWay);

    private double _executiveValue;

    /// <summary>
    /// Cout travaux (CTE).
    /// </summary>
    public double ExecutiveValue
    {
        get => _executiveValue;
        set => SetAndRaise(ExecutiveValueProperty, ref _executiveValue, value);
    }

    /// <summary>
    /// Property definition for <see cref="ExecutiveValue" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, double> ExecutiveValueProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, double>(nameof(ExecutiveValue), o => o.ExecutiveValue, defaultBindingMode: BindingMode.TwoWay);

    private double _negotiationValue;

    /// <summary>
    /// Cout total operation.
    /// </summary>
    public double NegotiationValue
    {
        get => _negotiationValue;
        set => SetAndRaise(NegotiationValueProperty, ref _negotiationValue, value);
    }

    /// <summary>
    /// Property definition for <see cref="NegotiationValue" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, double> NegotiationValueProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, double>(nameof(NegotiationValue), o => o.NegotiationValue, defaultBindingMode: BindingMode.TwoWay);

    private double _availableValue;

    /// <summary>
    /// Prix de vente reserve.
    /// </summary>
    public double AvailableValue
    {
        get => _availableValue;
        set => SetAndRaise(AvailableValueProperty, ref _availableValue, value);
    }

    /// <summary>
    /// Property definition for <see cref="AvailableValue" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, double> AvailableValueProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, double>(nameof(AvailableValue), o => o.AvailableValue, defaultBindingMode: BindingMode.TwoWay);

    private double _operatorMargin;

    /// <summary>
    /// Marge operateur retournee par le calcul promoteur.
    /// </summary>
    public double OperatorMargin
    {
        get => _operatorMargin;
        set => SetAndRaise(OperatorMarginProperty, ref _operatorMargin, value);
    }

    /// <summary>
    /// Property definition for <see cref="OperatorMargin" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, double> OperatorMarginProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, double>(nameof(OperatorMargin), o => o.OperatorMargin, defaultBindingMode: BindingMode.TwoWay);

    private string? _projectName;

    /// <summary>
    /// Nom du projet.
    /// </summary>
    public string? ProjectName
    {
        get => _projectName;
        set => SetAndRaise(ProjectNameProperty, ref _projectName, value);
    }

    /// <summary>
    /// Property definition for <see cref="ProjectName" />.
    /// </summary>
    public static readonly DirectProperty<FunnelIndicator, string?> ProjectNameProperty =
        AvaloniaProperty.RegisterDirect<FunnelIndicator, string?>(nameof(ProjectName), o => o.ProjectName, defaultBindingMode: BindingMode.TwoWay);

    private void OnValueChanged() => DrawDiagrams();

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    private void DrawDiagrams()
    {
        // Without the slider or the border nothing is drawn until the next property change.
        if (_slider == null || _canevas == null)
            return;

        // box_info collects the parts of the value text separated by '|', and is split at the end;
        // it stays "0 | 0" unless percentages can be computed.
        string box_info = "0 | 0";
        bool is_warning = false;

        /// Displays an error if zero
        /// Displays an error if Operation - Purchase price is less than zero.
        /// Displays an error if the adjusted price is less than zero.
        if (ExecutiveValue == 0 ||
            NegotiationValue - AvailableValue < 0 ||
            Value - ExecutiveValue < 0)
        {
            // Inconsistent input means a zero executive cost, an available price above the
            // negotiation value, or a slider value below the executive cost; the level drops to 0
            // and the value text loses its margin.
            is_warning = true;

            if (_slider != null && _tbValue != null)
            {
                _tbValue.Margin = new Thickness(0);
            }
            if (_slider != null) _slider.ScaleValueLevel = 0;
        }
        else
        {
            // A zero available or negotiation value centres the level at (10 - 2) / 2 = 4.
            // Otherwise the level uses r = (A - E) / (N - E) as ((1 - r) * 10 - 2) / 2, e.g. E =
            // 100, A = 150, N = 200 gives r = 0.5 and level 1.5; in that branch the text margin is
            // left unchanged.
            if (AvailableValue == 0 || NegotiationValue == 0)
            {
                /// Center case if not reserved
                if (_slider != null && _tbValue != null)
                {
                    _tbValue.Margin = new Thickness(0);
                }
                if (_slider != null)
                    _slider.ScaleValueLevel = (10 - LIMIT_DEVIATION) / 2;
                else
                    return;
            }
            else
            {
                /// Positioning of the top panel according to the sales price
                double totalLevel = _slider.ScaleValueLevel =
                    ((1 - ((AvailableValue - ExecutiveValue) / (NegotiationValue - ExecutiveValue))) * 10 - LIMIT_DEVIATION) / 2;

                /// Case of exceeding the area
                if (totalLevel > 4 || totalLevel < 0)
                {
                    // Levels above 4 come from A below E (negative r), levels below 0 from r above
                    // 0.8; both raise a warning but keep the computed level and percentages.
                    is_warning = true;
                }
            }

            /// If not in negative
            if (Value - ExecutiveValue > 0)
                box_info = $"{(ExecutiveValue / (Value - ExecutiveValue)) * 100:0} % | {(AvailableValue / Value) * 100:0} %";
            else
                box_info = "0 | 0";
        }

        /// The level of the left panel is always full (7)
        _slider.LeftBlocShadow = 7;

        /// Color management of disk information.
        if (is_warning == false)
        {
            // Normal palette: orange left block, green right block and value bar; the text colours
            // reuse the dark block colours.
            _slider.LeftBlocColorLight = Color.FromRgb(237, 193, 141);
            _slider.LeftBlocColorDark = Color.FromRgb(219, 148, 71);

            _slider.RightBlocColorLight = Color.FromRgb(156, 214, 168);
            _slider.RightBlocColorDark = Color.FromRgb(111, 207, 125);

            _slider.HighFromLightColor = Color.FromRgb(254, 241, 212);
            _slider.HighFromDarkColor = Color.FromRgb(250, 227, 178);

            _slider.ValueBarLightColor = Color.FromRgb(156, 214, 168);
            _slider.ValueBarDarkColor = Color.FromRgb(111, 207, 125);

            _slider.ArrowColor = Color.FromRgb(238, 238, 238);

            if (_tbProjectName != null) _tbProjectName.Foreground = new SolidColorBrush(_slider.LeftBlocColorDark);
            if (_tbValue != null) _tbValue.Foreground = new SolidColorBrush(_slider.RightBlocColorDark);
        }
        else
        {
            // The warning palette keeps the left block colours and turns the right block and the
            // value bar red.
            _slider.LeftBlocColorDark = Color.FromRgb(219, 148, 71);
            _slider.LeftBlocColorLight = Color.FromRgb(237, 193, 141);
            _slider.RightBlocColorLight = Color.FromRgb(255, 190, 190);
            _slider.RightBlocColorDark = Color.FromRgb(245, 116, 116);
            _slider.HighFromLightColor = Color.FromRgb(254, 241, 212);
            _slider.HighFromDarkColor = Color.FromRgb(250, 227, 178);
            _slider.ValueBarLightColor = Color.FromRgb(255, 190, 190);
            _slider.ValueBarDarkColor = Color.FromRgb(245, 116, 116);
            _slider.ArrowColor = Color.FromRgb(238, 238, 238);

            // A warning appends a third '?' part. E.g. E = 100, V = 150, A = 120 gives "200 % | 80
            // %" normally, while the first warning case always yields "0 | 0 | ?".
            box_info = $"{box_info} | ?";

            if (_tbProjectName != null) _tbProjectName.Foreground = new SolidColorBrush((Color)Color.Parse("#DB9447"));
            if (_tbValue != null) _tbValue.Foreground = new SolidColorBrush((Color)Color.Parse("#F57474"));
        }

        /// Split display of the box information
        string[] box_info_split = box_info.Split('|');

        /// Update of value information
        if (_tbValue != null)
        {
            if (is_warning == false)
            {
                // The split parts keep their spaces, so the text reads like "200 %  /  80 %".
                _tbValue.Text = $"{box_info_split[0]} / {box_info_split[1]}";
            }
            else
            {
                // Index 2 exists only because the warning branch appended the '?' part, so these
                // two branches must change together.
                _tbValue.Text = $"{box_info_split[0]} / {box_info_split[1]} / {box_info_split[2]}";
            }
        }
    }
}
