/*
 * Builds the bookings list page entirely in code: Populate fills a ListPageShell with a toolbar
 * (filter popup, new-booking button, overflow menu), a three-row content grid (message banner,
 * inline cancel and settle forms, then an empty state or the bookings table) and a pagination
 * footer. Every control reaches the view model through string binding paths, so renaming a
 * view-model property breaks the page without a compile error. Localize, Resource, Apply and
 * BindResource resolve texts and theme values, and the column helpers append columns in call
 * order. The grid and the overflow column menu share the same "Columns" source.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Listings.ViewModels;

namespace CytaVex.Modules.Listings.Views
{
    public partial class BookingsPage : ReactiveUserControl<BookingsViewModel>
    {
        private static void Populate(IServiceProvider serviceProvider, BookingsPage page)
        {
            // The shell becomes the page content before anything else is built, and every later
            // section hangs off one of its slots (Toolbar, PageContent, Footer).
            var shell = new ListPageShell();
            page.Content = shell;
            // Localize may return a binding rather than a plain string, which is why texts go
            // through Apply instead of a direct property assignment.
            Apply(shell, ListPageShell.TitleProperty, Localize(serviceProvider, "Bookings"));

            // Toolbar
            var toolbar = new StackPanel { Orientation = Orientation.Horizontal };
            shell.Toolbar = toolbar;
            // Resource reads the value once, so a spacing taken this way does not follow later
            // resource changes. Colours use BindResource for that.
            Apply(toolbar, StackPanel.SpacingProperty, Resource(page, "GapDefault"));
            toolbar.VerticalAlignment = VerticalAlignment.Center;

            var filterButton = new FilterButton();
            toolbar.Children.Add(filterButton);
            // The filter popup's apply action reuses RefreshCommand, the same command the overflow
            // refresh action and the empty-state retry use.
            filterButton.Bind(FilterButton.ActiveCountProperty, new Binding("ActiveFilterCount"));
            filterButton.Bind(FilterButton.ApplyCommandProperty, new Binding("RefreshCommand"));
            filterButton.Bind(FilterButton.ResetCommandProperty, new Binding("ResetFiltersCommand"));

            var filterPanel = new StackPanel();
            filterButton.FilterContent = filterPanel;
            Apply(filterPanel, StackPanel.SpacingProperty, Resource(page, "GapComfortable"));

            // CreateFilterSection adds the section to filterPanel itself, so the order of these
            // calls sets the order in the popup: Status, Property, From, To.
            var statusSection = CreateFilterSection(serviceProvider, page, filterPanel, "Status");
            var statusCombo = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            statusSection.Children.Add(statusCombo);
            statusCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("StatusFilters"));
            // With SelectedValueBinding set to "Value", StatusFilter receives each option's Value
            // property, not the BookingStatusOption object.
            statusCombo.Bind(SelectingItemsControl.SelectedValueProperty, new Binding("StatusFilter") { Mode = BindingMode.TwoWay });
            statusCombo.SelectedValueBinding = new Binding("Value");
            // The template ignores its item and builds a fresh control per option. That control
            // gets the option as its data context when it is shown.
            statusCombo.ItemTemplate = new FuncDataTemplate<BookingStatusOption>((_, _) => BuildStatusOptionItem(serviceProvider));

            var listingSection = CreateFilterSection(serviceProvider, page, filterPanel, "Property");
            var listingPicker = new EntityPicker { HorizontalAlignment = HorizontalAlignment.Stretch };
            listingSection.Children.Add(listingPicker);
            Apply(listingPicker, EntityPicker.WatermarkProperty, Localize(serviceProvider, "BookingListingFilterHint"));
            listingPicker.Bind(EntityPicker.ItemsSourceProperty, new Binding("Listings"));
            // Unlike the status combo, ListingFilter receives the selected listing object itself.
            // DisplayMemberPath only affects the text shown.
            listingPicker.Bind(EntityPicker.SelectedItemProperty, new Binding("ListingFilter") { Mode = BindingMode.TwoWay });
            listingPicker.DisplayMemberPath = "Name";

            var fromSection = CreateFilterSection(serviceProvider, page, filterPanel, "BookingFromDate");
            var fromPicker = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
            fromSection.Children.Add(fromPicker);
            // Both date pickers write straight into FromFilter and ToFilter. Nothing here checks
            // that the from date precedes the to date.
            fromPicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("FromFilter") { Mode = BindingMode.TwoWay });

            var toSection = CreateFilterSection(serviceProvider, page, filterPanel, "BookingToDate");
            var toPicker = new MinimalDatePicker { HorizontalAlignment = HorizontalAlignment.Stretch };
            toSection.Children.Add(toPicker);
            toPicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("ToFilter") { Mode = BindingMode.TwoWay });

            var newBookingButton = new Button();
            // Children are laid out in the order they are added, so the toolbar reads filter
            // button, new booking, overflow.
            toolbar.Children.Add(newBookingButton);
            newBookingButton.Classes.Add("Primary");
            newBookingButton.Bind(Button.CommandProperty, new Binding("NewBookingCommand"));
            Apply(newBookingButton, ContentControl.ContentProperty, Localize(serviceProvider, "BookingNew"));

            var overflow = new ToolbarOverflow();
            toolbar.Children.Add(overflow);
            // Spacing is set directly here instead of through Resource, so the overflow actions
            // stack with no gap.
            var overflowActions = new StackPanel { Spacing = 0d };
            overflow.Actions = overflowActions;

            var refreshAction = new ToolbarAction();
            overflowActions.Children.Add(refreshAction);
            Apply(refreshAction, ToolbarAction.IconProperty, Resource(page, "RotateIcon"));
            refreshAction.Bind(ToolbarAction.CommandProperty, new Binding("RefreshCommand"));
            Apply(refreshAction, ToolbarAction.TextProperty, Localize(serviceProvider, "Refresh"));

            var columnsSection = new ColumnsMenuSection();
            overflowActions.Children.Add(columnsSection);
            // This menu section and the grid's ListColumns options bind the same "Columns" object,
            // which ties the menu to the table columns by their keys.
            columnsSection.Bind(ColumnsMenuSection.ColumnsProperty, new Binding("Columns"));

            // Page content
            var content = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
            // Row layout: row 0 (Auto) holds the message banner, row 1 (Auto) holds the cancel and
            // settle forms, and row 2 (star) takes the remaining height for the empty state and
            // the table.
            shell.PageContent = content;

            var messageBorder = new Border();
            content.Children.Add(messageBorder);
            Grid.SetRow(messageBorder, 0);
            Apply(messageBorder, Layoutable.MarginProperty, Resource(page, "GapDefaultBottom"));
            Apply(messageBorder, Border.CornerRadiusProperty, Resource(page, "CornerRadiusSurface"));
            Apply(messageBorder, Decorator.PaddingProperty, Resource(page, "PaddingControl"));
            // The banner is visible only when Message is neither null nor empty, so clearing
            // Message hides it.
            messageBorder.Bind(Visual.IsVisibleProperty, new Binding("Message") { Converter = StringConverters.IsNotNullOrEmpty });
            // BindResource keeps the brush tied to the resource, so a theme change repaints the
            // banner without rebuilding the page.
            BindResource(messageBorder, Border.BackgroundProperty, "GrayBackgroundBrush");

            var messageText = new TextBlock();
            messageBorder.Child = messageText;
            messageText.Classes.Add("Meta");
            // MessageBrushKey is a resource key turned into a brush by the "KeyToBrush" converter.
            // If that resource is missing or is not an IValueConverter, the cast yields null and
            // the binding runs without a converter.
            messageText.Bind(TextBlock.ForegroundProperty, new Binding("MessageBrushKey") { Converter = Resource(page, "KeyToBrush") as IValueConverter });
            messageText.Bind(TextBlock.TextProperty, new Binding("Message"));

            // Cancel form
            var cancelBorder = new Border();
            content.Children.Add(cancelBorder);
            // The cancel and settle forms share row 1. When IsCancelling and IsSettling are both
            // true, the settle form, added later, is drawn over this one.
            Grid.SetRow(cancelBorder, 1);
            Apply(cancelBorder, Layoutable.MarginProperty, Resource(page, "GapDefaultBottom"));
            cancelBorder.Classes.Add("InlineForm");
            Apply(cancelBorder, Border.CornerRadiusProperty, Resource(page, "CornerRadiusSurface"));
            Apply(cancelBorder, Decorator.PaddingProperty, Resource(page, "PaddingControl"));
            // The form's visibility follows IsCancelling alone. Showing and hiding it is driven
            // from the view model, not from this view.
            cancelBorder.Bind(Visual.IsVisibleProperty, new Binding("IsCancelling"));
            BindResource(cancelBorder, Border.BackgroundProperty, "LightRedBrush");

            var cancelPanel = new StackPanel();
            cancelBorder.Child = cancelPanel;
            Apply(cancelPanel, StackPanel.SpacingProperty, Resource(page, "GapDefault"));

            var cancelTitle = new TextBlock();
            cancelPanel.Children.Add(cancelTitle);
            cancelTitle.Classes.Add("Meta");
            BindResource(cancelTitle, TextBlock.ForegroundProperty, "RedBrush");
            Apply(cancelTitle, TextBlock.TextProperty, Localize(serviceProvider, "BookingCancelTitle"));

            var cancelReason = new TextBox();
            cancelPanel.Children.Add(cancelReason);
            Apply(cancelReason, TextBox.WatermarkProperty, Localize(serviceProvider, "BookingCancelReason"));
            cancelReason.Bind(TextBox.TextProperty, new Binding("CancelReason") { Mode = BindingMode.TwoWay });

            var cancelButtons = new StackPanel { Orientation = Orientation.Horizontal };
            cancelPanel.Children.Add(cancelButtons);
            Apply(cancelButtons, StackPanel.SpacingProperty, Resource(page, "GapDefault"));

            var confirmCancelButton = new Button();
            cancelButtons.Children.Add(confirmCancelButton);
            confirmCancelButton.Classes.Add("Primary");
            // IsEnabled is bound separately from the command, so the button stays disabled
            // whenever CanConfirmCancel is false, whatever the command itself reports.
            confirmCancelButton.Bind(InputElement.IsEnabledProperty, new Binding("CanConfirmCancel"));
            confirmCancelButton.Bind(Button.CommandProperty, new Binding("ConfirmCancelCommand"));
            Apply(confirmCancelButton, ContentControl.ContentProperty, Localize(serviceProvider, "Confirm"));

            var dismissCancelButton = new Button();
            cancelButtons.Children.Add(dismissCancelButton);
            dismissCancelButton.Bind(Button.CommandProperty, new Binding("DismissCancelCommand"));
            Apply(dismissCancelButton, ContentControl.ContentProperty, Localize(serviceProvider, "Cancel"));

            // Settle form
            var settleBorder = new Border();
            content.Children.Add(settleBorder);
            Grid.SetRow(settleBorder, 1);
            Apply(settleBorder, Layoutable.MarginProperty, Resource(page, "GapDefaultBottom"));
            settleBorder.Classes.Add("InlineForm");
            Apply(settleBorder, Border.CornerRadiusProperty, Resource(page, "CornerRadiusSurface"));
            Apply(settleBorder, Decorator.PaddingProperty, Resource(page, "PaddingControl"));
            settleBorder.Bind(Visual.IsVisibleProperty, new Binding("IsSettling"));
            BindResource(settleBorder, Border.BackgroundProperty, "GrayBackgroundBrush");

            var settlePanel = new StackPanel();
            settleBorder.Child = settlePanel;
            Apply(settlePanel, StackPanel.SpacingProperty, Resource(page, "GapDefault"));

            var settleTitle = new TextBlock();
            settlePanel.Children.Add(settleTitle);
            settleTitle.Classes.Add("Meta");
            Apply(settleTitle, TextBlock.TextProperty, Localize(serviceProvider, "BookingSettleTitle"));

            // The amount cannot go below 0, and each spinner step adds or removes 1000. "0.##"
            // shows at most two decimals with no grouping, so 1500.5 displays as "1500.5" and 1200
            // as "1200".
            var settleAmount = new NumericUpDown
            {
                Minimum = 0m,
                Increment = 1000m,
                FormatString = "0.##"
            };
            settlePanel.Children.Add(settleAmount);
            settleAmount.Bind(NumericUpDown.ValueProperty, new Binding("SettleAmount") { Mode = BindingMode.TwoWay });

            var settleMethod = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            settlePanel.Children.Add(settleMethod);
            settleMethod.Bind(ItemsControl.ItemsSourceProperty, new Binding("PaymentMethods"));
            // SettleMethod receives the selected payment-method object itself. The template is
            // typed as object because the item type is not fixed here.
            settleMethod.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SettleMethod") { Mode = BindingMode.TwoWay });
            settleMethod.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPaymentMethodItem(serviceProvider));

            var settleButtons = new StackPanel { Orientation = Orientation.Horizontal };
            settlePanel.Children.Add(settleButtons);
            Apply(settleButtons, StackPanel.SpacingProperty, Resource(page, "GapDefault"));

            var confirmSettleButton = new Button();
            settleButtons.Children.Add(confirmSettleButton);
            confirmSettleButton.Classes.Add("Primary");
            // As with the cancel form, CanConfirmSettle gates the button independently of
            // ConfirmSettleCommand.
            confirmSettleButton.Bind(InputElement.IsEnabledProperty, new Binding("CanConfirmSettle"));
            confirmSettleButton.Bind(Button.CommandProperty, new Binding("ConfirmSettleCommand"));
            Apply(confirmSettleButton, ContentControl.ContentProperty, Localize(serviceProvider, "BookingSettle"));

            var dismissSettleButton = new Button();
            settleButtons.Children.Add(dismissSettleButton);
            dismissSettleButton.Bind(Button.CommandProperty, new Binding("DismissSettleCommand"));
            Apply(dismissSettleButton, ContentControl.ContentProperty, Localize(serviceProvider, "Cancel"));

            // Empty state
            var emptyState = new EmptyState();
            content.Children.Add(emptyState);
            // The "!" prefix negates the value in the binding path, so the loading indicator shows
            // while IsLoaded is false.
            emptyState.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
            emptyState.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
            emptyState.Bind(EmptyState.RetryCommandProperty, new Binding("RefreshCommand"));
            Grid.SetRow(emptyState, 2);
            // The empty state and the table sit in the same row. Their visibility comes from two
            // separate flags, HasAnyResult and HasBookings, and this view does not make them
            // exclusive.
            emptyState.Bind(Visual.IsVisibleProperty, new Binding("!HasAnyResult"));
            Apply(emptyState, EmptyState.MessageProperty, Localize(serviceProvider, "BookingNone"));
            Apply(emptyState, EmptyState.HintProperty, Localize(serviceProvider, "BookingNoneHint"));

            // Bookings table
            var bookingsGrid = new DataGrid();
            content.Children.Add(bookingsGrid);
            Grid.SetRow(bookingsGrid, 2);
            // The grid is read-only. Opening a booking goes through the row behavior below, not
            // through cell editing.
            bookingsGrid.IsReadOnly = true;
            bookingsGrid.Bind(Visual.IsVisibleProperty, new Binding("HasBookings"));
            bookingsGrid.Bind(ListColumns.OptionsProperty, new Binding("Columns"));
            bookingsGrid.Bind(DataGrid.ItemsSourceProperty, new Binding("Bookings"));

            var rowBehavior = new DataGridBehavior();
            // The binding source is the grid itself, so OpenCommand is read from the grid's
            // DataContext (the page view model), not from a row.
            rowBehavior.Bind(DataGridBehavior.RowCommandProperty, new Binding("DataContext.OpenCommand") { Source = bookingsGrid });
            Interaction.GetBehaviors(bookingsGrid).Add(rowBehavior);

            // Each call appends a column, so call order is column order. The key string doubles as
            // the header's localization key and as the ListColumns key matched against "Columns".
            AddTemplateColumn(bookingsGrid, serviceProvider, "Number", new DataGridLength(1.4, DataGridLengthUnitType.Star), BuildNumberCell, false);
            AddTemplateColumn(bookingsGrid, serviceProvider, "Property", new DataGridLength(2, DataGridLengthUnitType.Star), BuildPropertyCell, true);
            AddTemplateColumn(bookingsGrid, serviceProvider, "Client", new DataGridLength(2, DataGridLengthUnitType.Star), BuildClientCell, true);
            // The period and the rate size to their text, so neither is cut.
            AddTextColumn(bookingsGrid, serviceProvider, "Period", DataGridLength.Auto, "PeriodText");
            AddTextColumn(bookingsGrid, serviceProvider, "Nights", new DataGridLength(1, DataGridLengthUnitType.Star), "NightsText");
            AddTemplateColumn(bookingsGrid, serviceProvider, "Status", new DataGridLength(1.8, DataGridLengthUnitType.Star), BuildStatusCell, false);
            AddTemplateColumn(bookingsGrid, serviceProvider, "Settlement", new DataGridLength(1.8, DataGridLengthUnitType.Star), BuildSettlementCell, false);
            AddTextColumn(bookingsGrid, serviceProvider, "Rate", DataGridLength.Auto, "RateText");
            AddTemplateColumn(bookingsGrid, serviceProvider, "Total", new DataGridLength(1.4, DataGridLengthUnitType.Star), BuildTotalCell, false);

            // The actions column gets no header and no ListColumns key, unlike the columns added
            // through the helpers.
            var actionsColumn = new DataGridTemplateColumn();
            actionsColumn.CellStyleClasses.Add("IsClickAbleElement");
            actionsColumn.CellStyleClasses.Add("Flush");
            // A fixed pixel width keeps this column out of the star sharing. The remaining width
            // is split among the other columns by their star weights, for example 1.4 out of a
            // total of 11.4.
            actionsColumn.Width = new DataGridLength(44);
            actionsColumn.CellTemplate = new FuncDataTemplate<BookingRow>((_, _) => BuildActionsCell(serviceProvider));
            bookingsGrid.Columns.Add(actionsColumn);

            // The footer gets no bindings here.
            shell.Footer = new PaginationFooter();

            var nameScope = new NameScope();
            NameScope.SetNameScope(page, nameScope);
            // The name scope is completed only after every control has been created. No control
            // built above sets a Name.
            nameScope.Complete();
        }

        /// <summary>
        /// Returns the section with its label already in place, so the caller's editor lands under
        /// the label. The section is attached to the parent before it is returned.
        /// </summary>
        private static StackPanel CreateFilterSection(IServiceProvider serviceProvider, BookingsPage page, StackPanel parent, string labelKey)
        {
            var section = new StackPanel();
            parent.Children.Add(section);
            // GapTight spaces the label from its editor, while the parent's GapComfortable spaces
            // the sections apart.
            Apply(section, StackPanel.SpacingProperty, Resource(page, "GapTight"));

            var label = new TextBlock();
            section.Children.Add(label);
            label.Classes.Add("PopupSectionLabel");
            Apply(label, TextBlock.TextProperty, Localize(serviceProvider, labelKey));

            return section;
        }

        /// <summary>
        /// Adds a template column. The cell factory runs for each cell it builds, receives only the
        /// service provider, and does not see its row. A clickable column adds the
        /// "IsClickAbleElement" style class, which only Property and Client use.
        /// </summary>
        private static void AddTemplateColumn(DataGrid grid, IServiceProvider serviceProvider, string key, DataGridLength width, Func<IServiceProvider, Control> buildCell, bool clickable)
        {
            var column = new DataGridTemplateColumn();
            if (clickable)
                column.CellStyleClasses.Add("IsClickAbleElement");
            // Setting the key before the column is added means the grid already carries the key
            // when it receives the column.
            ListColumns.SetKey(column, key);
            Apply(column, DataGridColumn.HeaderProperty, Localize(serviceProvider, key));
            column.Width = width;
            column.CellTemplate = new FuncDataTemplate<BookingRow>((_, _) => buildCell(serviceProvider));
            grid.Columns.Add(column);
        }

        /// <summary>
        /// Adds a plain text column bound to a preformatted text property of the row (such as
        /// "PeriodText"). These columns carry no style classes.
        /// </summary>
        private static void AddTextColumn(DataGrid grid, IServiceProvider serviceProvider, string key, DataGridLength width, string path)
        {
            var column = new DataGridTextColumn();
            ListColumns.SetKey(column, key);
            Apply(column, DataGridColumn.HeaderProperty, Localize(serviceProvider, key));
            column.Width = width;
            column.Binding = new Binding(path);
            grid.Columns.Add(column);
        }

        /// <summary>
        /// A new extension is created for every key, and the result may be an IBinding, which Apply
        /// then binds rather than sets.
        /// </summary>
        private static object? Localize(IServiceProvider serviceProvider, string key) =>
            new LanguageLocalizeExtension(key).ProvideValue(serviceProvider);

        /// <summary>
        /// Looks in the page's resources first and falls back to the application. If there is no
        /// current application, the result is null.
        /// </summary>
        private static object? Resource(BookingsPage page, string key) =>
            page.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

        /// <summary>
        /// Binds to the resource observable instead of reading the value once, so the property
        /// follows later changes to that resource.
        /// </summary>
        private static void BindResource(Control target, AvaloniaProperty property, string key) =>
            target.Bind(property, target.GetResourceObservable(key));

        /// <summary>
        /// A binding is attached with Bind, and any other value, including null, is written with
        /// SetValue. This lets one call site accept both a localized binding and a plain resource
        /// value.
        /// </summary>
        private static void Apply(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }
    }
}
