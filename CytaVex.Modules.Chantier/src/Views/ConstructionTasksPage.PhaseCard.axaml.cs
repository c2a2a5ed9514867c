/*
 * Builds, in code, the visual tree for one phase card on the construction tasks page: a bordered
 * card with a title and edit/photos actions, a progress bar and percent input, an inline
 * correction form, info texts, a late chip and a correction note. BuildPhaseCard creates every
 * piece and wires it through small helpers that evaluate Avalonia markup extensions against the
 * supplied IServiceProvider, so resources, localization and reflection bindings resolve as they
 * would in markup. Plain paths bind to the card's own DataContext, while command paths go through
 * PageCommandPath to the page view model and pass the card's DataContext as parameter.
 */
using System;
using System.Reactive;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Chantier.ViewModels;
using ReactiveUI;

namespace CytaVex.Modules.Chantier.Views;

public partial class ConstructionTasksPage : ReactiveUserControl<ConstructionTasksViewModel>
{
    /// <summary>
    /// Climbs to the nearest UserControl ancestor and casts its DataContext to
    /// ConstructionTasksViewModel, so commands bind to the page view model instead of the card's
    /// data context; the trailing dot allows plain concatenation, e.g.
    /// "...DataContext).EditPhaseCommand".
    /// </summary>
    private const string PageCommandPath = "$parent[UserControl].((vm:ConstructionTasksViewModel)DataContext).";

    /// <summary>
    /// Every helper receives the same services provider, and all resource, localization and binding
    /// lookups resolve through it, so it must be one the markup extensions can evaluate against.
    /// </summary>
    private static Control BuildPhaseCard(IServiceProvider services)
    {
        var card = new Border { Width = 268 };
        // Static resources go through ApplyValue, so whether the lookup yields a plain value or a
        // binding, it lands on the property correctly.
        ApplyValue(card, Decorator.PaddingProperty, StaticResource(services, "PaddingRoomy"));
        ApplyValue(card, Border.CornerRadiusProperty, StaticResource(services, "CornerRadiusSurface"));
        // Brushes are bound as dynamic resources rather than set, so the card follows resource
        // changes at runtime.
        card.Bind(Border.BackgroundProperty, DynamicResource(services, "AppCardBrush"));
        card.Bind(Border.BorderBrushProperty, DynamicResource(services, "CardBorderBrush"));
        ApplyValue(card, Border.BorderThicknessProperty, StaticResource(services, "BorderThin"));

        var content = new StackPanel();
        ApplyValue(content, StackPanel.SpacingProperty, StaticResource(services, "GapTight"));
        card.Child = content;

        // The title column takes the remaining width and trims with an ellipsis while the actions
        // column sizes to content, so a long name cannot push the actions out of the fixed
        // 268-wide card.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var title = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(title, 0);
        title.Classes.Add("BodyStrong");
        title.Bind(TextBlock.TextProperty, ReflectionBinding(services, "Name"));
        header.Children.Add(title);

        var rowActions = new RowActions { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(rowActions, 1);
        var actionPanel = new StackPanel();
        actionPanel.Children.Add(CreateAction(services, "EditIcon", "EditPhaseCommand", "Edit"));
        actionPanel.Children.Add(CreateAction(services, "GalleryDefaultImageIcon", "PhotosCommand", "PhasePhotos"));
        rowActions.Actions = actionPanel;
        header.Children.Add(rowActions);
        content.Children.Add(header);

        var progress = new ProgressBar { Minimum = 0, Maximum = 100, Height = 6 };
        // Display only: reads ProgressValue one-way on the same 0..100 scale the input below uses,
        // and never writes back.
        progress.Bind(RangeBase.ValueProperty, ReflectionBinding(services, "ProgressValue", BindingMode.OneWay));
        content.Children.Add(progress);

        var progressRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        // Decimal bounds match NumericUpDown's decimal Value; spinning steps by 5 (40 becomes 45)
        // within 0..100, and "0.##" drops trailing zeros, so 42.5 shows as "42.5" and 40 as "40".
        var percentInput = new NumericUpDown
        {
            Width = 104,
            Minimum = 0m,
            Maximum = 100m,
            Increment = 5m,
            FormatString = "0.##"
        };
        Grid.SetColumn(percentInput, 0);
        // TwoWay pushes typed or spun values back into ProgressPercent on the card's data context.
        percentInput.Bind(NumericUpDown.ValueProperty, ReflectionBinding(services, "ProgressPercent", BindingMode.TwoWay));
        progressRow.Children.Add(percentInput);

        var openTasks = new TextBlock();
        Grid.SetColumn(openTasks, 1);
        openTasks.Classes.Add("Micro");
        ApplyValue(openTasks, Layoutable.MarginProperty, StaticResource(services, "GapDefaultLeft"));
        openTasks.VerticalAlignment = VerticalAlignment.Center;
        openTasks.TextTrimming = TextTrimming.CharacterEllipsis;
        openTasks.Bind(TextBlock.TextProperty, ReflectionBinding(services, "OpenTaskCountText"));
        progressRow.Children.Add(openTasks);
        content.Children.Add(progressRow);

        var correctionForm = new StackPanel();
        correctionForm.Classes.Add("InlineForm");
        // The whole inline form is shown only while IsCorrecting is true.
        correctionForm.Bind(Visual.IsVisibleProperty, ReflectionBinding(services, "IsCorrecting"));
        ApplyValue(correctionForm, StackPanel.SpacingProperty, StaticResource(services, "GapTight"));

        var correctionHint = new TextBlock { TextWrapping = TextWrapping.Wrap };
        correctionHint.Classes.Add("Meta");
        correctionHint.Bind(TextBlock.ForegroundProperty, DynamicResource(services, "GoldBrush"));
        ApplyValue(correctionHint, TextBlock.TextProperty, Localize(services, "PhaseProgressDownNeedsReason"));
        correctionForm.Children.Add(correctionHint);

        var reasonInput = new TextBox();
        // TwoWay so the text typed here reaches CorrectionReasonInput, where the page's confirm
        // command can read it from the phase it receives as parameter.
        reasonInput.Bind(TextBox.TextProperty, ReflectionBinding(services, "CorrectionReasonInput", BindingMode.TwoWay));
        ApplyValue(reasonInput, TextBox.WatermarkProperty, Localize(services, "PhaseCorrectionReason"));
        correctionForm.Children.Add(reasonInput);

        var correctionButtons = new StackPanel { Orientation = Orientation.Horizontal };
        ApplyValue(correctionButtons, StackPanel.SpacingProperty, StaticResource(services, "GapTight"));
        // Confirm passes null and keeps its themed background; Cancel gets a brush with zero
        // alpha, so it renders without a visible fill.
        correctionButtons.Children.Add(CreateChipButton(services, "ConfirmCorrectionCommand", "Confirm", null));
        correctionButtons.Children.Add(CreateChipButton(services, "DismissCorrectionCommand", "Cancel", new ImmutableSolidColorBrush(0x00FFFFFFu)));
        correctionForm.Children.Add(correctionButtons);
        content.Children.Add(correctionForm);

        var infoRow = new StackPanel { Orientation = Orientation.Horizontal };
        ApplyValue(infoRow, StackPanel.SpacingProperty, StaticResource(services, "GapDefault"));
        // Each info text binds its visibility to its own Has flag, so any of the three can be
        // hidden independently of the others.
        infoRow.Children.Add(CreateInfoText(services, "HasPlanning", "PlanningText"));
        infoRow.Children.Add(CreateInfoText(services, "HasWeight", "WeightText"));
        infoRow.Children.Add(CreateInfoText(services, "HasMilestones", "MilestoneText"));
        content.Children.Add(infoRow);

        var lateChip = new Border();
        lateChip.Classes.Add("Chip");
        lateChip.Bind(Visual.IsVisibleProperty, ReflectionBinding(services, "IsLate"));
        lateChip.HorizontalAlignment = HorizontalAlignment.Left;
        // Both chip colors arrive as resource keys on the data context and are turned into brushes
        // by the KeyToBrush converter.
        lateChip.Bind(Border.BackgroundProperty, ReflectionBinding(services, "LateBackgroundKey", converter: KeyToBrush(services)));
        var lateText = new TextBlock();
        lateText.Classes.Add("Micro");
        lateText.Bind(TextBlock.ForegroundProperty, ReflectionBinding(services, "LateBrushKey", converter: KeyToBrush(services)));
        lateText.Bind(TextBlock.TextProperty, ReflectionBinding(services, "LateText"));
        lateChip.Child = lateText;
        content.Children.Add(lateChip);

        var correctionText = new TextBlock();
        // The correction note appears only while HasCorrection is true.
        correctionText.Bind(Visual.IsVisibleProperty, ReflectionBinding(services, "HasCorrection"));
        correctionText.Classes.Add("Meta");
        correctionText.TextWrapping = TextWrapping.Wrap;
        correctionText.Bind(TextBlock.TextProperty, ReflectionBinding(services, "CorrectionText"));
        content.Children.Add(correctionText);

        return card;
    }

    /// <summary>
    /// CommandParameter uses a pathless binding, i.e. the card's own DataContext, so the page-level
    /// command knows which phase it acts on.
    /// </summary>
    private static ToolbarAction CreateAction(IServiceProvider services, string iconKey, string commandName, string textKey)
    {
        var action = new ToolbarAction();
        ApplyValue(action, ToolbarAction.IconProperty, StaticResource(services, iconKey));
        action.Bind(ToolbarAction.CommandProperty, ReflectionBinding(services, PageCommandPath + commandName));
        action.Bind(ToolbarAction.CommandParameterProperty, ReflectionBinding(services));
        ApplyValue(action, ToolbarAction.TextProperty, Localize(services, textKey));
        return action;
    }

    /// <summary>
    /// A null background leaves Background unset, so the style or theme value still applies.
    /// </summary>
    private static Button CreateChipButton(IServiceProvider services, string commandName, string textKey, IBrush? background)
    {
        var button = new Button();
        ApplyValue(button, TemplatedControl.PaddingProperty, StaticResource(services, "PaddingChip"));
        ApplyValue(button, TemplatedControl.CornerRadiusProperty, StaticResource(services, "CornerRadiusControl"));
        if (background != null)
        {
            button.Background = background;
        }
        button.Bind(Button.CommandProperty, ReflectionBinding(services, PageCommandPath + commandName));
        button.Bind(Button.CommandParameterProperty, ReflectionBinding(services));
        ApplyValue(button, ContentControl.ContentProperty, Localize(services, textKey));
        return button;
    }

    /// <summary>
    /// Builds a small label whose visibility and text come from two separate paths on the card's
    /// data context.
    /// </summary>
    private static TextBlock CreateInfoText(IServiceProvider services, string visiblePath, string textPath)
    {
        var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        text.Classes.Add("Micro");
        text.Bind(Visual.IsVisibleProperty, ReflectionBinding(services, visiblePath));
        text.Bind(TextBlock.TextProperty, ReflectionBinding(services, textPath));
        return text;
    }

    /// <summary>
    /// Yields null when the resource is not an IValueConverter; ReflectionBinding then sets no
    /// converter and the raw key reaches the brush property.
    /// </summary>
    private static IValueConverter? KeyToBrush(IServiceProvider services)
    {
        return StaticResource(services, "KeyToBrush") as IValueConverter;
    }

    /// <summary>
    /// Evaluates a StaticResourceExtension against the provider; callers pass the result through
    /// ApplyValue rather than assuming its type.
    /// </summary>
    private static object? StaticResource(IServiceProvider services, string key)
    {
        return new StaticResourceExtension(key).ProvideValue(services);
    }

    /// <summary>
    /// Returns a binding rather than a value, so callers must attach it with Bind.
    /// </summary>
    private static IBinding DynamicResource(IServiceProvider services, string key)
    {
        return new DynamicResourceExtension(key).ProvideValue(services);
    }

    /// <summary>
    /// The localized result goes through ApplyValue, so it is bound if the extension returns a
    /// binding and set once otherwise.
    /// </summary>
    private static object? Localize(IServiceProvider services, string key)
    {
        return new LanguageLocalizeExtension(key).ProvideValue(services);
    }

    /// <summary>
    /// A null path creates a binding to the DataContext itself; Default mode defers to the target
    /// property's own default; the converter is assigned only when supplied.
    /// </summary>
    private static IBinding ReflectionBinding(
        IServiceProvider services,
        string? path = null,
        BindingMode mode = BindingMode.Default,
        IValueConverter? converter = null)
    {
        var extension = path == null ? new ReflectionBindingExtension() : new ReflectionBindingExtension(path);
        extension.Mode = mode;
        if (converter != null)
        {
            extension.Converter = converter;
        }
        return extension.ProvideValue(services);
    }

    /// <summary>
    /// Markup extensions may return either a binding or a direct value: a binding is attached with
    /// Bind so updates flow, anything else, including null, is stored once with SetValue.
    /// </summary>
    private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        if (value is IBinding binding)
        {
            target.Bind(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }
}
