/*
 * Builds, in code, a five-column grid row for one due order entry whose controls all bind to
 * properties of the row's data context. The first column stacks the label with an optional
 * partial-payment line and an optional phase line, followed by due date, a colored aging chip, the
 * remaining amount and a pay action. Margins, spacing, brushes and the icon come from resource
 * lookups.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class PurchaseOrderOverviewView : ReactiveUserControl<PurchaseOrderOverviewViewModel>
{
	#region Vorlagen

	/// <summary>
	/// Erzeugt die Zeile einer Bestellung mit Bezeichnung, Fälligkeit, Alterskennzeichnung, Restbetrag und Zahlungsaktion.
	/// </summary>
	private Control BuildOrderDueRow()
	{
		// Turns the accent key values bound on the chip into brushes; it is null when the resource
		// is not an IValueConverter.
		var keyToBrush = this.FindResource("KeyToBrush") as IValueConverter;

		// The first column takes the leftover width and wraps the label, while columns 1 to 4 size
		// to their content.
		var row = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto,Auto"),
			Margin = ThicknessResource("GapTightY")
		};

		var info = new StackPanel
		{
			Spacing = Convert.ToDouble(this.FindResource("GapTight"), CultureInfo.InvariantCulture)
		};
		Grid.SetColumn(info, 0);
		info.Children.Add(new TextBlock
		{
			Classes = { "Body" },
			[!TextBlock.TextProperty] = new Binding("Label"),
			TextWrapping = TextWrapping.Wrap,
			VerticalAlignment = VerticalAlignment.Center
		});
		// Each meta line is hidden unless its flag is true, so rows without a partial payment or
		// phase stay compact.
		info.Children.Add(new TextBlock
		{
			Classes = { "Meta" },
			[!Visual.IsVisibleProperty] = new Binding("IsPartial"),
			[!TextBlock.TextProperty] = new Binding("PartialText")
		});
		info.Children.Add(new TextBlock
		{
			Classes = { "Meta" },
			[!Visual.IsVisibleProperty] = new Binding("HasPhase"),
			[!TextBlock.TextProperty] = new Binding("PhaseName")
		});
		row.Children.Add(info);

		var dueDate = new TextBlock
		{
			Classes = { "Meta" },
			Margin = ThicknessResource("GapDefaultX"),
			VerticalAlignment = VerticalAlignment.Center,
			[!TextBlock.TextProperty] = new Binding("DueDateText")
		};
		Grid.SetColumn(dueDate, 1);
		row.Children.Add(dueDate);

		var chip = new Border
		{
			Classes = { "Chip" },
			Margin = ThicknessResource("GapDefaultRight"),
			[!Border.BackgroundProperty] = new Binding("AccentBgKey") { Converter = keyToBrush },
			Child = new TextBlock
			{
				Classes = { "Micro" },
				[!TextBlock.ForegroundProperty] = new Binding("AccentFgKey") { Converter = keyToBrush },
				[!TextBlock.TextProperty] = new Binding("AgingLabel")
			}
		};
		Grid.SetColumn(chip, 2);
		row.Children.Add(chip);

		var remaining = new TextBlock
		{
			FontWeight = FontWeight.SemiBold,
			VerticalAlignment = VerticalAlignment.Center,
			Margin = ThicknessResource("GapDefaultRight")
		};
		Grid.SetColumn(remaining, 3);
		remaining.Inlines!.Add(new Run
		{
			[!Run.TextProperty] = new Binding("RemainingText")
		});
		row.Children.Add(remaining);

		// The row's own data context is the entry, so the command is taken from the enclosing
		// UserControl's view model; the path-less Binding passes the entry itself as the command
		// parameter.
		var payAction = new ToolbarAction
		{
			[!Visual.IsVisibleProperty] = new Binding("CanPay"),
			[!ToolbarAction.CommandProperty] = new Binding("DataContext.PayDueCommand")
			{
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
			},
			[!ToolbarAction.CommandParameterProperty] = new Binding()
		};
		payAction.SetValue(ToolbarAction.IconProperty, this.FindResource("CashierIcon"));

		// The localization extension may return a binding or a plain value, so the text is bound
		// or set accordingly.
		var payText = new LanguageLocalizeExtension("DuePay").ProvideValue(null!);
		if (payText is IBinding textBinding)
			payAction.Bind(ToolbarAction.TextProperty, textBinding);
		else
			payAction.SetValue(ToolbarAction.TextProperty, payText);

		var actions = new RowActions
		{
			VerticalAlignment = VerticalAlignment.Center,
			Actions = new StackPanel { Children = { payAction } }
		};
		Grid.SetColumn(actions, 4);
		row.Children.Add(actions);

		return row;
	}

	/// <summary>
	/// Liefert einen Abstand aus den Ressourcen.
	/// </summary>
	private Thickness ThicknessResource(string key)
	{
		// A missing or non-Thickness resource yields default, a zero thickness on all sides.
		return this.FindResource(key) is Thickness value ? value : default;
	}

	#endregion
}
