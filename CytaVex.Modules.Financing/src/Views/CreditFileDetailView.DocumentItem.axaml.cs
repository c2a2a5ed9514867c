/*
 * Builds, in code, the visual tree for one document row of the credit file view: a header with the
 * document name, status labels and an overdue chip, a set of row actions, and an inline waive
 * form. Text and visibility bind to the row's own data context, while commands come from the
 * enclosing UserControl's DataContext and take the row as parameter. Resource and localization
 * lookups run through markup extensions evaluated with the supplied service provider, and
 * ApplyValue either binds or sets each result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Financing.ViewModels;
using System;

#nullable disable
namespace CytaVex.Modules.Financing.Views;

public partial class CreditFileDetailView : ReactiveUserControl<CreditFileDetailViewModel>
{
  private partial class DocumentItemTemplate
  {
    /// <summary>
    /// Each call creates a new tree, and paths such as Name resolve against whatever DataContext
    /// the returned root receives from its host.
    /// </summary>
    public static object Build(IServiceProvider serviceProvider)
    {
      var root = new StackPanel();
      SetStaticResource(root, Layoutable.MarginProperty, "GapTightY", serviceProvider);
      SetStaticResource(root, StackPanel.SpacingProperty, "GapTight", serviceProvider);

      // The star column gives the info panel the remaining width, and the Auto column sizes the
      // actions to their content.
      var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
      root.Children.Add(header);
      SetStaticResource(header, Grid.ColumnSpacingProperty, "GapDefault", serviceProvider);

      var info = new StackPanel { Orientation = Orientation.Horizontal };
      header.Children.Add(info);
      Grid.SetColumn(info, 0);
      SetStaticResource(info, StackPanel.SpacingProperty, "GapDefault", serviceProvider);

      var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      info.Children.Add(name);
      name.Classes.Add("Body");
      name.Bind(TextBlock.TextProperty, new Binding("Name"));
      name.TextWrapping = TextWrapping.Wrap;

      var provided = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      info.Children.Add(provided);
      provided.Classes.Add("Micro");
      provided.Bind(Visual.IsVisibleProperty, new Binding("IsProvided"));
      // A resource observable rather than a one-off lookup, so the brush follows later changes to
      // the GreenBrush resource.
      provided.Bind(TextBlock.ForegroundProperty, provided.GetResourceObservable("GreenBrush"));
      provided.Bind(TextBlock.TextProperty, new Binding("ProvidedText"));

      var notApplicable = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
      info.Children.Add(notApplicable);
      notApplicable.Classes.Add("Meta");
      notApplicable.Bind(Visual.IsVisibleProperty, new Binding("IsNotApplicable"));
      notApplicable.Bind(TextBlock.TextProperty, new Binding("NotApplicableReason"));

      var overdueChip = new Border();
      info.Children.Add(overdueChip);
      overdueChip.Classes.Add("Chip");
      overdueChip.Bind(Visual.IsVisibleProperty, new Binding("IsOverdue"));
      overdueChip.Bind(Border.BackgroundProperty, overdueChip.GetResourceObservable("LightRedBrush"));

      var overdueText = new TextBlock();
      overdueChip.Child = overdueText;
      overdueText.Classes.Add("Micro");
      overdueText.Bind(TextBlock.ForegroundProperty, overdueText.GetResourceObservable("RedBrush"));
      // The chip's text is fixed per language; only its visibility depends on IsOverdue.
      SetLocalized(overdueText, TextBlock.TextProperty, "CreditDocOverdue", serviceProvider);

      var rowActions = new RowActions();
      header.Children.Add(rowActions);
      Grid.SetColumn(rowActions, 1);
      rowActions.VerticalAlignment = VerticalAlignment.Center;

      var actionPanel = new StackPanel();
      rowActions.Actions = actionPanel;
      // Provide and Waive share IsPending, so both appear or disappear together, while Open Scan
      // depends only on HasAttachment.
      actionPanel.Children.Add(CreateAction("DocumentUploadIcon", "IsPending", "ProvideCommand", "CreditDocProvide", serviceProvider));
      actionPanel.Children.Add(CreateAction("CancelIcon", "IsPending", "BeginWaiveCommand", "CreditDocWaive", serviceProvider));
      actionPanel.Children.Add(CreateAction("DocumentFileIcon", "HasAttachment", "OpenScanCommand", "CreditDocOpenScan", serviceProvider));

      // Three columns "*,8,Auto": the text box stretches in column 0, a fixed 8-unit column
      // separates it from the button in column 2.
      var waiveForm = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,Auto") };
      root.Children.Add(waiveForm);
      waiveForm.Classes.Add("InlineForm");
      waiveForm.Bind(Visual.IsVisibleProperty, new Binding("IsWaiving"));

      var reason = new TextBox();
      waiveForm.Children.Add(reason);
      Grid.SetColumn(reason, 0);
      SetLocalized(reason, TextBox.WatermarkProperty, "CreditDocWaiveHint", serviceProvider);
      // TwoWay so the typed reason is written back to ReasonInput, where ConfirmWaiveCommand can
      // read it from the row.
      reason.Bind(TextBox.TextProperty, new Binding("ReasonInput") { Mode = BindingMode.TwoWay });

      var confirm = new Button();
      waiveForm.Children.Add(confirm);
      Grid.SetColumn(confirm, 2);
      confirm.Classes.Add("Primary");
      SetStaticResource(confirm, Button.PaddingProperty, "PaddingChip", serviceProvider);
      confirm.Bind(Button.CommandProperty, ViewModelBinding("ConfirmWaiveCommand"));
      // An empty Binding passes the row's DataContext itself, so the view-level command knows
      // which document to confirm.
      confirm.Bind(Button.CommandParameterProperty, new Binding());
      SetLocalized(confirm, ContentControl.ContentProperty, "Confirm", serviceProvider);

      return root;
    }

    /// <summary>
    /// Shared factory for the three row actions: icon resource, visibility path, view-model command
    /// with the row as parameter, and localized label.
    /// </summary>
    private static ToolbarAction CreateAction(string icon, string visibleWhen, string command, string textKey, IServiceProvider serviceProvider)
    {
      var action = new ToolbarAction();
      SetStaticResource(action, ToolbarAction.IconProperty, icon, serviceProvider);
      action.Bind(Visual.IsVisibleProperty, new Binding(visibleWhen));
      action.Bind(ToolbarAction.CommandProperty, ViewModelBinding(command));
      action.Bind(ToolbarAction.CommandParameterProperty, new Binding());
      SetLocalized(action, ToolbarAction.TextProperty, textKey, serviceProvider);
      return action;
    }

    /// <summary>
    /// Row paths resolve against the document item, so commands are taken from the DataContext of
    /// the nearest UserControl ancestor instead, e.g. "ProvideCommand" becomes
    /// "DataContext.ProvideCommand" on that control.
    /// </summary>
    private static Binding ViewModelBinding(string command)
    {
      return new Binding("DataContext." + command)
      {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
      };
    }

    private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, object key, IServiceProvider serviceProvider)
    {
      // The extension is evaluated once, here, with the caller's service provider rather than
      // through XAML loading.
      ApplyValue(target, property, new StaticResourceExtension(key).ProvideValue(serviceProvider));
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
    {
      ApplyValue(target, property, new LanguageLocalizeExtension(key).ProvideValue(serviceProvider));
    }

    private static void ApplyValue(AvaloniaObject target, AvaloniaProperty property, object value)
    {
      // A markup extension can yield either a binding or a plain value; bindings are attached so
      // they keep updating, anything else is set once.
      if (value is IBinding binding)
        target.Bind(property, binding);
      else
        target.SetValue(property, value);
    }
  }
}
