/*
 * Builds the whole price request editor in code rather than markup: a three-row grid with a
 * header, a scrolling body of form sections and a footer of action buttons. Every control gets its
 * data through string-path bindings, resolved against the view's data context, so renaming a view
 * model property breaks the screen without a compile error. Layout values and brushes come from
 * application resources, and user-visible text comes from the Localize helper. Much of the editing
 * surface is tied to IsOpen, which either disables a control or hides it.
 */
using System;
using Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Purchases.ViewModels;

namespace CytaVex.Modules.Purchases.Views;

public partial class AddEditPriceRequestView : ReactiveUserControl<AddEditPriceRequestViewModel>
{
	/// <summary>
	/// Creates and attaches every control in one pass, ending with the view's Content set to the
	/// root grid. The services provider is passed to each Localize call and captured by the item
	/// and cell templates, so the same provider must stay usable for as long as templates can be
	/// built.
	/// </summary>
	private static void BuildLayout(IServiceProvider services, AddEditPriceRequestView view)
	{
		// Resource performs a single lookup, so this minimum width is fixed at build time and does
		// not follow later resource changes.
		view.SetValue(Layoutable.MinWidthProperty, Resource("PanelWidthWide"));
		view.VerticalAlignment = VerticalAlignment.Stretch;

		// Auto, star, Auto sizes the header and footer to their content and gives the scroll
		// viewer all remaining height. Together with the stretch alignment above, this keeps the
		// footer pinned to the bottom while only the body scrolls.
		Grid root = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
		view.Content = root;

		// Header with title and close button
		Grid header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		Grid.SetRow(header, 0);
		header.SetValue(Layoutable.MarginProperty, Resource("GapGroupX"));
		// A fixed height keeps the header the same size whatever the title's text or font.
		header.Height = 54.0;
		root.Children.Add(header);

		TextBlock title = new TextBlock();
		Grid.SetColumn(title, 0);
		title.Classes.Add("Title");
		title.VerticalAlignment = VerticalAlignment.Center;
		title.Bind(TextBlock.TextProperty, new Binding("EditorTitle"));
		header.Children.Add(title);

		Button closeButton = new Button();
		closeButton.Classes.Add("PanelClose");
		Grid.SetColumn(closeButton, 1);
		// The close button shows only an icon, so its localized tooltip is its only text.
		Localize(services, closeButton, ToolTip.TipProperty, "Close");
		// Binds to the same CancelCommand as the footer Cancel button, so both ways of leaving the
		// editor run the same logic.
		closeButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));
		Viewbox closeViewbox = new Viewbox { Height = 12.0 };
		Path closeIcon = new Path();
		closeIcon.SetValue(Path.DataProperty, Resource("CloseIcon"));
		closeIcon.Stretch = Stretch.Uniform;
		closeViewbox.Child = closeIcon;
		closeButton.Content = closeViewbox;
		header.Children.Add(closeButton);

		// Scrollable body
		ScrollViewer scrollViewer = new ScrollViewer();
		Grid.SetRow(scrollViewer, 1);
		// With horizontal scrolling disabled, the body is measured at the viewer's width rather
		// than infinite width. Wrapping text such as the award summary and the message borders
		// depends on this; without it they would stay on one line and grow sideways.
		scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
		root.Children.Add(scrollViewer);

		StackPanel body = new StackPanel { Margin = new Thickness(16.0, 4.0, 16.0, 8.0) };
		body.SetValue(StackPanel.SpacingProperty, Resource("GapGroup"));
		scrollViewer.Content = body;

		// Award summary
		Border awardBorder = new Border();
		// Hidden unless IsAwarded is true, so a request that has not been awarded shows no summary
		// card.
		awardBorder.Bind(Visual.IsVisibleProperty, new Binding("IsAwarded"));
		awardBorder.Classes.Add("CardBorder");
		awardBorder.SetValue(Decorator.PaddingProperty, Resource("PaddingControl"));
		TextBlock awardSummary = new TextBlock();
		awardSummary.Classes.Add("Body");
		awardSummary.TextWrapping = TextWrapping.Wrap;
		awardSummary.Bind(TextBlock.TextProperty, new Binding("AwardSummary"));
		awardBorder.Child = awardSummary;
		body.Children.Add(awardBorder);

		// Subject, carrier and due date
		Grid mainFields = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,*,*") };
		mainFields.SetValue(Grid.ColumnSpacingProperty, Resource("GapDefault"));
		body.Children.Add(mainFields);

		StackPanel subjectPanel = new StackPanel();
		Grid.SetColumn(subjectPanel, 0);
		subjectPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		mainFields.Children.Add(subjectPanel);

		TextBlock subjectLabel = new TextBlock();
		subjectLabel.Classes.Add("Meta");
		Localize(services, subjectLabel, TextBlock.TextProperty, "Subject");
		subjectPanel.Children.Add(subjectLabel);

		TextBox subjectBox = new TextBox();
		subjectBox.Bind(TextBox.TextProperty, new Binding("Subject") { Mode = BindingMode.TwoWay });
		// Subject, carrier, due date and notes are disabled rather than hidden when IsOpen is
		// false, so their values stay readable on a closed request.
		subjectBox.Bind(InputElement.IsEnabledProperty, new Binding("IsOpen"));
		Localize(services, subjectBox, TextBox.WatermarkProperty, "PriceRequestSubjectHint");
		subjectPanel.Children.Add(subjectBox);

		StackPanel carrierPanel = new StackPanel();
		Grid.SetColumn(carrierPanel, 1);
		carrierPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		mainFields.Children.Add(carrierPanel);

		TextBlock carrierLabel = new TextBlock();
		carrierLabel.Classes.Add("Meta");
		Localize(services, carrierLabel, TextBlock.TextProperty, "Carrier");
		carrierPanel.Children.Add(carrierLabel);

		CarrierPicker carrierPicker = new CarrierPicker();
		carrierPicker.Bind(InputElement.IsEnabledProperty, new Binding("IsOpen"));
		// The kinds string is passed through exactly as written; the picker decides how to
		// interpret it.
		carrierPicker.Kinds = "promotion,listing,project";
		Localize(services, carrierPicker, CarrierPicker.WatermarkProperty, "SearchHere");
		// TwoWay writes the picked carrier back to the view model. The other direction keeps the
		// picker showing the model's value when the editor loads.
		carrierPicker.Bind(CarrierPicker.SelectedCarrierProperty, new Binding("Carrier") { Mode = BindingMode.TwoWay });
		carrierPanel.Children.Add(carrierPicker);

		StackPanel duePanel = new StackPanel();
		Grid.SetColumn(duePanel, 2);
		duePanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		mainFields.Children.Add(duePanel);

		TextBlock dueLabel = new TextBlock();
		dueLabel.Classes.Add("Meta");
		Localize(services, dueLabel, TextBlock.TextProperty, "PriceRequestDue");
		duePanel.Children.Add(dueLabel);

		MinimalDatePicker duePicker = new MinimalDatePicker();
		duePicker.Bind(InputElement.IsEnabledProperty, new Binding("IsOpen"));
		duePicker.HorizontalAlignment = HorizontalAlignment.Stretch;
		duePicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("DueDate") { Mode = BindingMode.TwoWay });
		duePanel.Children.Add(duePicker);

		// Request lines
		StackPanel linesPanel = new StackPanel();
		linesPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		body.Children.Add(linesPanel);

		Grid linesHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		linesPanel.Children.Add(linesHeader);

		TextBlock linesTitle = new TextBlock();
		Grid.SetColumn(linesTitle, 0);
		linesTitle.Classes.Add("SectionTitle");
		Localize(services, linesTitle, TextBlock.TextProperty, "PriceRequestLines");
		linesHeader.Children.Add(linesTitle);

		Button addLineButton = new Button();
		Grid.SetColumn(addLineButton, 1);
		addLineButton.Classes.Add("Ghost");
		// Hidden rather than disabled: on a request that is not open, the add-line action
		// disappears entirely.
		addLineButton.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));
		addLineButton.Bind(Button.CommandProperty, new Binding("AddLineCommand"));
		Localize(services, addLineButton, ContentControl.ContentProperty, "PoAddLine");
		linesHeader.Children.Add(addLineButton);

		ItemsControl linesList = new ItemsControl();
		linesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Lines"));
		// Both template arguments are ignored, and every line gets a freshly built control. Its
		// bindings resolve against the RequestLineEditor item, which the items control assigns as
		// that control's data context.
		linesList.ItemTemplate = new FuncDataTemplate<RequestLineEditor>((_, _) => (Control)ItemTemplates.BuildRequestLine(services));
		linesPanel.Children.Add(linesList);

		// Suppliers and offers
		StackPanel suppliersPanel = new StackPanel();
		suppliersPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		body.Children.Add(suppliersPanel);

		TextBlock suppliersTitle = new TextBlock();
		suppliersTitle.Classes.Add("SectionTitle");
		Localize(services, suppliersTitle, TextBlock.TextProperty, "PriceRequestSuppliers");
		suppliersPanel.Children.Add(suppliersTitle);

		Grid addSupplierGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
		// Hiding the whole grid removes the supplier picker and its add button together when the
		// request is not open. The offers list below stays visible.
		addSupplierGrid.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));
		suppliersPanel.Children.Add(addSupplierGrid);

		StackPanel supplierPickerPanel = new StackPanel();
		Grid.SetColumn(supplierPickerPanel, 0);
		supplierPickerPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		addSupplierGrid.Children.Add(supplierPickerPanel);

		TextBlock supplierLabel = new TextBlock();
		supplierLabel.Classes.Add("Meta");
		Localize(services, supplierLabel, TextBlock.TextProperty, "SupplierToConsult");
		supplierPickerPanel.Children.Add(supplierLabel);

		EntityPicker supplierPicker = new EntityPicker();
		supplierPicker.HorizontalAlignment = HorizontalAlignment.Stretch;
		supplierPicker.Bind(EntityPicker.ItemsSourceProperty, new Binding("Suppliers"));
		// The picked supplier is only staged in SupplierToAdd. AddSupplierCommand is what acts on
		// it.
		supplierPicker.Bind(EntityPicker.SelectedItemProperty, new Binding("SupplierToAdd") { Mode = BindingMode.TwoWay });
		supplierPickerPanel.Children.Add(supplierPicker);

		Button addSupplierButton = new Button();
		Grid.SetColumn(addSupplierButton, 1);
		addSupplierButton.Classes.Add("Secondary");
		addSupplierButton.SetValue(Layoutable.MarginProperty, Resource("GapDefaultLeft"));
		addSupplierButton.Bind(Button.CommandProperty, new Binding("AddSupplierCommand"));
		Localize(services, addSupplierButton, ContentControl.ContentProperty, "PriceRequestConsult");
		addSupplierGrid.Children.Add(addSupplierButton);

		ItemsControl offersList = new ItemsControl();
		offersList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Offers"));
		// As with the request lines, each OfferEditor item becomes the data context of its own
		// freshly built card.
		offersList.ItemTemplate = new FuncDataTemplate<OfferEditor>((_, _) => (Control)ItemTemplates.BuildOfferCard(services));
		suppliersPanel.Children.Add(offersList);

		// Price comparison
		StackPanel comparisonPanel = new StackPanel();
		comparisonPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		// The entire comparison section is hidden until HasOffers is true. The spread text inside
		// it also needs HasComparison, so offers can be present before a spread is shown.
		comparisonPanel.Bind(Visual.IsVisibleProperty, new Binding("HasOffers"));
		body.Children.Add(comparisonPanel);

		TextBlock comparisonTitle = new TextBlock();
		comparisonTitle.Classes.Add("SectionTitle");
		Localize(services, comparisonTitle, TextBlock.TextProperty, "PriceComparison");
		comparisonPanel.Children.Add(comparisonTitle);

		TextBlock spreadText = new TextBlock();
		spreadText.Classes.Add("Meta");
		spreadText.Bind(TextBlock.TextProperty, new Binding("SpreadText"));
		spreadText.Bind(Visual.IsVisibleProperty, new Binding("HasComparison"));
		comparisonPanel.Children.Add(spreadText);

		DataGrid comparisonGrid = new DataGrid();
		// Read-only because every row is derived data. The only interaction is through the action
		// cell template.
		comparisonGrid.IsReadOnly = true;
		comparisonGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("Comparison"));
		// Inside a vertical StackPanel the grid is offered unlimited height and would grow to fit
		// every row. This cap makes it scroll internally instead.
		comparisonGrid.MaxHeight = 260.0;

		DataGridTextColumn rankColumn = new DataGridTextColumn();
		// The rank header is a literal symbol and is not localized.
		rankColumn.Header = "#";
		rankColumn.Width = DataGridLength.Auto;
		rankColumn.Binding = new Binding("RankText");
		comparisonGrid.Columns.Add(rankColumn);

		DataGridTextColumn supplierColumn = new DataGridTextColumn();
		Localize(services, supplierColumn, DataGridColumn.HeaderProperty, "Supplier");
		// Rank, delay, status and action take their content width, and the rest is split 2:1:1.
		// For 400 pixels left over, supplier gets 200 and each total gets 100.
		supplierColumn.Width = new DataGridLength(2.0, DataGridLengthUnitType.Star);
		supplierColumn.Binding = new Binding("SupplierName");
		comparisonGrid.Columns.Add(supplierColumn);

		DataGridTextColumn totalColumn = new DataGridTextColumn();
		Localize(services, totalColumn, DataGridColumn.HeaderProperty, "TotalExclTax");
		totalColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
		totalColumn.Binding = new Binding("TotalText");
		comparisonGrid.Columns.Add(totalColumn);

		DataGridTextColumn totalInclTaxColumn = new DataGridTextColumn();
		Localize(services, totalInclTaxColumn, DataGridColumn.HeaderProperty, "TotalInclTax");
		totalInclTaxColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
		totalInclTaxColumn.Binding = new Binding("TotalInclTaxText");
		comparisonGrid.Columns.Add(totalInclTaxColumn);

		DataGridTextColumn delayColumn = new DataGridTextColumn();
		Localize(services, delayColumn, DataGridColumn.HeaderProperty, "OfferDelayDays");
		delayColumn.Width = DataGridLength.Auto;
		delayColumn.Binding = new Binding("DelayText");
		comparisonGrid.Columns.Add(delayColumn);

		DataGridTemplateColumn statusColumn = new DataGridTemplateColumn();
		Localize(services, statusColumn, DataGridColumn.HeaderProperty, "Status");
		statusColumn.Width = DataGridLength.Auto;
		// Template cells receive the ComparisonRow of their row as data context, so the status and
		// action builders bind against row properties.
		statusColumn.CellTemplate = new FuncDataTemplate<ComparisonRow>((_, _) => (Control)ItemTemplates.BuildComparisonStatus(services));
		comparisonGrid.Columns.Add(statusColumn);

		DataGridTemplateColumn actionColumn = new DataGridTemplateColumn();
		actionColumn.Width = DataGridLength.Auto;
		actionColumn.CellTemplate = new FuncDataTemplate<ComparisonRow>((_, _) => (Control)ItemTemplates.BuildComparisonAction(services));
		// This column has no localized header; it holds only the per-row action built by the
		// template.
		comparisonGrid.Columns.Add(actionColumn);

		comparisonPanel.Children.Add(comparisonGrid);

		StackPanel awardReasonPanel = new StackPanel();
		awardReasonPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		// The award reason box is only available while the request is open. It hides with its
		// label instead of being disabled like the notes.
		awardReasonPanel.Bind(Visual.IsVisibleProperty, new Binding("IsOpen"));
		comparisonPanel.Children.Add(awardReasonPanel);

		TextBlock awardReasonLabel = new TextBlock();
		awardReasonLabel.Classes.Add("Meta");
		Localize(services, awardReasonLabel, TextBlock.TextProperty, "PriceRequestAwardReason");
		awardReasonPanel.Children.Add(awardReasonLabel);

		TextBox awardReasonBox = new TextBox();
		awardReasonBox.Bind(TextBox.TextProperty, new Binding("AwardReason") { Mode = BindingMode.TwoWay });
		awardReasonBox.AcceptsReturn = true;
		// AcceptsReturn allows multi-line input, but the fixed height keeps the box small; extra
		// lines scroll within it.
		awardReasonBox.Height = 56.0;
		Localize(services, awardReasonBox, TextBox.WatermarkProperty, "PriceRequestAwardReasonHint");
		awardReasonPanel.Children.Add(awardReasonBox);

		// Notes
		StackPanel notesPanel = new StackPanel();
		notesPanel.SetValue(StackPanel.SpacingProperty, Resource("GapTight"));
		body.Children.Add(notesPanel);

		TextBlock notesLabel = new TextBlock();
		notesLabel.Classes.Add("Meta");
		Localize(services, notesLabel, TextBlock.TextProperty, "Notes");
		notesPanel.Children.Add(notesLabel);

		TextBox notesBox = new TextBox();
		notesBox.Bind(TextBox.TextProperty, new Binding("Notes") { Mode = BindingMode.TwoWay });
		notesBox.AcceptsReturn = true;
		notesBox.Height = 56.0;
		notesBox.Bind(InputElement.IsEnabledProperty, new Binding("IsOpen"));
		notesPanel.Children.Add(notesBox);

		// Information message
		Border messageBorder = new Border();
		// Shown only when Message is neither null nor empty, so clearing Message to either one
		// removes the banner.
		messageBorder.Bind(Visual.IsVisibleProperty, new Binding("Message") { Converter = StringConverters.IsNotNullOrEmpty });
		messageBorder.SetValue(Border.CornerRadiusProperty, Resource("CornerRadiusControl"));
		messageBorder.SetValue(Decorator.PaddingProperty, Resource("PaddingControl"));
		// GetResourceObservable keeps the brush in step with resource changes, such as a theme
		// switch. The values fetched through Resource are read only once.
		messageBorder.Bind(Border.BackgroundProperty, messageBorder.GetResourceObservable("BlueBackgroundBrush"));
		TextBlock messageText = new TextBlock();
		messageText.Classes.Add("Meta");
		messageText.TextWrapping = TextWrapping.Wrap;
		messageText.Bind(TextBlock.ForegroundProperty, messageText.GetResourceObservable("SaturatedBlueBrush"));
		messageText.Bind(TextBlock.TextProperty, new Binding("Message"));
		messageBorder.Child = messageText;
		body.Children.Add(messageBorder);

		// Error message
		Border errorBorder = new Border();
		// Same visibility rule as the information message, applied to EditorError. Both banners
		// can be visible at the same time.
		errorBorder.Bind(Visual.IsVisibleProperty, new Binding("EditorError") { Converter = StringConverters.IsNotNullOrEmpty });
		errorBorder.SetValue(Border.CornerRadiusProperty, Resource("CornerRadiusControl"));
		errorBorder.SetValue(Decorator.PaddingProperty, Resource("PaddingControl"));
		errorBorder.Bind(Border.BackgroundProperty, errorBorder.GetResourceObservable("LightRedBrush"));
		TextBlock errorText = new TextBlock();
		errorText.Classes.Add("Meta");
		errorText.TextWrapping = TextWrapping.Wrap;
		errorText.Bind(TextBlock.ForegroundProperty, errorText.GetResourceObservable("RedBrush"));
		errorText.Bind(TextBlock.TextProperty, new Binding("EditorError"));
		errorBorder.Child = errorText;
		body.Children.Add(errorBorder);

		// Footer buttons
		Grid footer = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
		Grid.SetRow(footer, 2);
		footer.Margin = new Thickness(16.0, 8.0, 16.0, 16.0);
		root.Children.Add(footer);

		Button cancelRequestButton = new Button();
		Grid.SetColumn(cancelRequestButton, 0);
		cancelRequestButton.Classes.Add("Ghost");
		// Visibility and enablement come from different properties: the button exists only when
		// editing, and CanCancelRequest decides whether it can be pressed.
		cancelRequestButton.Bind(Visual.IsVisibleProperty, new Binding("IsEdit"));
		cancelRequestButton.Bind(InputElement.IsEnabledProperty, new Binding("CanCancelRequest"));
		cancelRequestButton.Bind(Button.CommandProperty, new Binding("CancelRequestCommand"));
		Localize(services, cancelRequestButton, ContentControl.ContentProperty, "PriceRequestCancel");
		footer.Children.Add(cancelRequestButton);

		Button cancelButton = new Button();
		Grid.SetColumn(cancelButton, 2);
		cancelButton.SetValue(Layoutable.MarginProperty, Resource("GapDefaultRight"));
		cancelButton.Classes.Add("Secondary");
		cancelButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));
		Localize(services, cancelButton, ContentControl.ContentProperty, "Cancel");
		footer.Children.Add(cancelButton);

		Button saveButton = new Button();
		Grid.SetColumn(saveButton, 3);
		saveButton.Classes.Add("Primary");
		// The explicit CanSave binding sets whether Save is enabled, separately from anything the
		// command itself reports.
		saveButton.Bind(InputElement.IsEnabledProperty, new Binding("CanSave"));
		saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
		Localize(services, saveButton, ContentControl.ContentProperty, "Save");
		footer.Children.Add(saveButton);
	}

	/// <summary>
	/// Looks the key up in the current application's resources and returns null when there is no
	/// application or the key is not found. Callers pass that result straight into SetValue.
	/// </summary>
	private static object? Resource(string key)
	{
		return Application.Current?.FindResource(key);
	}

	/// <summary>
	/// Hands the key to LanguageLocalizeExtension and applies whatever it provides. A binding
	/// result is attached, so the property keeps following that binding, while any other result is
	/// set once as a fixed value.
	/// </summary>
	private static void Localize(IServiceProvider services, AvaloniaObject target, AvaloniaProperty property, string key)
	{
		object value = new LanguageLocalizeExtension(key).ProvideValue(services);
		// Checking for IBinding lets the same helper serve text, watermark, tooltip, content and
		// column header properties.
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
