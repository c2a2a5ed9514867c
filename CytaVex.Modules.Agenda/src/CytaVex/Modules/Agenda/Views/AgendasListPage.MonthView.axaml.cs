/*
 * Builds, in code, the controls for a month calendar: a one-row, seven-column strip of weekday
 * headers and a six-row, seven-column grid of day cells. Each builder receives a service provider
 * so that static resource keys resolve against the calling context. A day cell binds to its data
 * context. It dims days outside the current month, highlights today's number badge and lists that
 * day's entries through BuildMonthCellEntry. Below the entries it shows a note about hidden items.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Modules.Agenda.Models;
using CytaVex.Modules.Agenda.ViewModels;

namespace CytaVex.Modules.Agenda.Views;

public partial class AgendasListPage : ReactiveUserControl<AgendasListViewModel>
{
	private partial class Builders
	{
		public static object BuildWeekDaysPanel(IServiceProvider serviceProvider)
		{
			var weekDayPanel = new UniformGrid();
			// Template priority means a local value set later on this panel takes precedence over
			// these row and column counts.
			weekDayPanel.SetValue(UniformGrid.ColumnsProperty, 7, BindingPriority.Template);
			weekDayPanel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
			return weekDayPanel;
		}

		public static object BuildWeekDayHeader(IServiceProvider serviceProvider)
		{
			var textBlock = new TextBlock
			{
				HorizontalAlignment = HorizontalAlignment.Center
			};
			textBlock.Classes.Add("Meta");
			// A binding with no path targets the data context itself, so each weekday item is
			// shown as its own text.
			textBlock.Bind(TextBlock.TextProperty, new Binding());
			return textBlock;
		}

		public static object BuildMonthCellsPanel(IServiceProvider serviceProvider)
		{
			var monthPanel = new UniformGrid();
			monthPanel.SetValue(UniformGrid.ColumnsProperty, 7, BindingPriority.Template);
			// Six rows of seven give 42 cells, enough for any month. For example, a 31-day month
			// starting in the last column fills 1 day in row one, 28 in rows two to five and 2 in
			// row six.
			monthPanel.SetValue(UniformGrid.RowsProperty, 6, BindingPriority.Template);
			return monthPanel;
		}

		public static object BuildMonthCell(IServiceProvider serviceProvider)
		{
			var cell = new Border
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch
			};
			SetStaticResource(cell, Decorator.PaddingProperty, "PaddingTight", serviceProvider);
			SetStaticResource(cell, Border.BorderThicknessProperty, "BorderThin", serviceProvider);
			cell.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("CardBorderBrush"));
			cell.Bind(Border.BackgroundProperty, new DynamicResourceExtension("AppCardBrush"));
			cell.Classes.Add("MonthCell");
			// The "!" negates IsCurrentMonth, so the Outside class is present only for days
			// outside the month. The style below then drops those cells to 0.45 opacity.
			cell.BindClass("Outside", new Binding("!IsCurrentMonth"), null);
			cell.Styles.Add(new Style(x => x.OfType<Border>().Class("MonthCell").Class("Outside"))
			{
				Setters = { new Setter(Visual.OpacityProperty, 0.45) }
			});

			var grid = new Grid
			{
				RowDefinitions = new RowDefinitions
				{
					new RowDefinition(GridLength.Auto),
					new RowDefinition(1.0, GridUnitType.Star)
				}
			};
			cell.Child = grid;

			var dayBadge = new Border
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 22.0,
				Height = 22.0
			};
			grid.Children.Add(dayBadge);
			Grid.SetRow(dayBadge, 0);
			SetStaticResource(dayBadge, Border.CornerRadiusProperty, "CornerRadiusControl", serviceProvider);
			// The Today class gives the badge the blue background, and the second style recolours
			// the day number inside it so it stays readable.
			dayBadge.BindClass("Today", new Binding("IsToday"), null);
			dayBadge.Styles.Add(new Style(x => x.OfType<Border>().Class("Today"))
			{
				Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BlueBrush")) }
			});
			dayBadge.Styles.Add(new Style(x => x.OfType<Border>().Class("Today").Descendant().OfType<TextBlock>())
			{
				Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("DefaultForegroundBrush")) }
			});

			var dayNumber = new TextBlock
			{
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};
			dayBadge.Child = dayNumber;
			dayNumber.Classes.Add("Meta");
			dayNumber.Bind(TextBlock.TextProperty, new Binding("DayNumber"));

			var content = new StackPanel();
			grid.Children.Add(content);
			Grid.SetRow(content, 1);
			SetStaticResource(content, StackPanel.SpacingProperty, "GapTight", serviceProvider);
			SetStaticResource(content, Layoutable.MarginProperty, "GapTightTop", serviceProvider);

			var items = new ItemsControl();
			content.Children.Add(items);
			items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
			// Each agenda entry in the cell is built by BuildMonthCellEntry with the same service provider.
			items.ItemTemplate = new FuncDataTemplate<AgendaModel>((_, _) => (Control)BuildMonthCellEntry(serviceProvider));

			var hiddenInfo = new TextBlock();
			content.Children.Add(hiddenInfo);
			hiddenInfo.Classes.Add("Micro");
			// The hidden-items note takes no space unless HasHidden is true.
			hiddenInfo.Bind(Visual.IsVisibleProperty, new Binding("HasHidden"));
			hiddenInfo.Bind(TextBlock.TextProperty, new Binding("HiddenText"));

			return cell;
		}

		private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key, IServiceProvider serviceProvider)
		{
			// ProvideValue resolves the key once, when the control is built. Unlike the
			// DynamicResource bindings for the brushes, these values do not follow later resource
			// changes.
			target.SetValue(property, new StaticResourceExtension(key).ProvideValue(serviceProvider));
		}
	}
}
