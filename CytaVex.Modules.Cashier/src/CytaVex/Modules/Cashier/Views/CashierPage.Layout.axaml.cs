/*
 * Builds the cashier page in code instead of markup. It uses a list page shell, with six balance
 * cards as the header and a toolbar of search, filter, new-movement menu and overflow actions. The
 * page content is the movement grid under an empty state and a save-error banner, and a pagination
 * footer closes the shell. Every binding names a view-model property as a path string, so renaming
 * a CashierViewModel property breaks the binding without a compile error. Resources are looked up
 * on the page and then on the application, and a missing key leaves the property untouched. Texts
 * go through LanguageLocalizeExtension, called by hand with a small service provider.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;

namespace CytaVex.Modules.Cashier.Views
{
    public partial class CashierPage : Avalonia.ReactiveUI.ReactiveUserControl<CytaVex.Modules.Cashier.ViewModels.CashierViewModel>
    {
        private void BuildLayout()
        {
            // Put in the page's own resources, where the page-first lookup in FindStaticResource
            // finds it before the application's.
            Resources["RemovalNoteConverter"] = CreateRemovalNoteConverter();

            var shell = new ListPageShell();
            Content = shell;
            Localize(shell, ListPageShell.TitleProperty, "Cashier");

            shell.Header = BuildHeader();
            shell.Toolbar = BuildToolbar();
            shell.PageContent = BuildPageContent();
            shell.Footer = new PaginationFooter();

            // None of the controls built here sets a Name, so the page gets a fresh scope that is
            // completed at once.
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private Grid BuildHeader()
        {
            // Six equal star columns, one card each, in column order 0 to 5; each card's margin
            // key depends on its place.
            var header = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 88,
                Margin = new Thickness(16, 0, 16, 24),
                ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*,*")
            };

            // The first four cards stretch their body; the cash and bank cards keep the grid's
            // default alignment.
            var overallBody = CreateCardBody(true);
            overallBody.Children.Add(CreateCardTitle("OverallBalance", true));
            overallBody.Children.Add(CreateCardValue("OverallBalanceAmount"));
            header.Children.Add(CreateCard(0, "GapComfortableRight", overallBody));

            var inBody = CreateCardBody(true);
            // The In and Out cards put their label in a two-column row instead of a plain title.
            inBody.Children.Add(CreateCardLabelRow("InMoney"));
            inBody.Children.Add(CreateCardValue("InMoneyAmount"));
            header.Children.Add(CreateCard(1, "GapComfortableX", inBody));

            var outBody = CreateCardBody(true);
            outBody.Children.Add(CreateCardLabelRow("OutMoney"));
            outBody.Children.Add(CreateCardValue("OutMoneyAmount"));
            header.Children.Add(CreateCard(2, "GapComfortableX", outBody));

            var debtBody = CreateCardBody(true);
            debtBody.Children.Add(CreateCardTitle("DebtMoney", true));
            debtBody.Children.Add(CreateCardValue("DebtMoneyAmount"));
            header.Children.Add(CreateCard(3, "GapComfortableLeft", debtBody));

            var cashBody = CreateCardBody(false);
            cashBody.Children.Add(CreateCardTitle("CashBalance", false));
            cashBody.Children.Add(CreateCardValue("CashBalanceAmount"));
            header.Children.Add(CreateCard(4, "GapComfortableX", cashBody));

            var bankBody = CreateCardBody(false);
            bankBody.Children.Add(CreateCardTitle("BankBalance", false));
            bankBody.Children.Add(CreateCardValue("BankBalanceAmount"));
            header.Children.Add(CreateCard(5, "GapComfortableLeft", bankBody));

            return header;
        }

        /// <summary>
        /// Margin, corner radius and thickness are read once as static values. The border brush is
        /// bound dynamically, so it follows a theme change.
        /// </summary>
        private Border CreateCard(int column, string marginKey, Control child)
        {
            var card = new Border
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            Grid.SetColumn(card, column);
            SetResource(card, Layoutable.MarginProperty, marginKey);
            SetResource(card, Border.CornerRadiusProperty, "CornerRadiusSurface");
            SetResource(card, Border.BorderThicknessProperty, "BorderThin");
            card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("DefaultBorderBrush"));
            card.Child = child;
            return card;
        }

        /// <summary>
        /// Row 0 holds the label and row 1 the value, which takes the remaining height.
        /// </summary>
        private Grid CreateCardBody(bool stretch)
        {
            var body = new Grid();
            if (stretch)
            {
                body.VerticalAlignment = VerticalAlignment.Stretch;
                body.HorizontalAlignment = HorizontalAlignment.Stretch;
            }
            body.RowDefinitions = new RowDefinitions("Auto,*");
            SetResource(body, Layoutable.MarginProperty, "GapSectionXGroupY");
            return body;
        }

        private static TextBlock CreateCardLabel(string key)
        {
            var label = new TextBlock();
            Localize(label, TextBlock.TextProperty, key);
            label.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GrayForegroundBrush"));
            label.Classes.Add("Body");
            return label;
        }

        private static TextBlock CreateCardTitle(string key, bool stretch)
        {
            var title = CreateCardLabel(key);
            Grid.SetRow(title, 0);
            if (stretch)
                title.HorizontalAlignment = HorizontalAlignment.Stretch;
            title.TextAlignment = TextAlignment.Left;
            return title;
        }

        /// <summary>
        /// Only the star column is filled; the Auto column stays empty and takes no width.
        /// </summary>
        private static Grid CreateCardLabelRow(string key)
        {
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            Grid.SetRow(row, 0);
            var label = CreateCardLabel(key);
            Grid.SetColumn(label, 0);
            label.HorizontalAlignment = HorizontalAlignment.Stretch;
            row.Children.Add(label);
            return row;
        }

        /// <summary>
        /// With the currency converter missing, FindConverter returns null and the amount is bound
        /// without conversion.
        /// </summary>
        private TextBlock CreateCardValue(string path)
        {
            var value = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetRow(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding(path) { Converter = FindConverter("CurrencyConverter") });
            value.Classes.Add("StatValue");
            return value;
        }

        private Grid BuildToolbar()
        {
            var toolbar = new Grid();

            var actions = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            SetResource(actions, StackPanel.SpacingProperty, "GapComfortable");
            actions.Orientation = Orientation.Horizontal;
            toolbar.Children.Add(actions);

            var search = new TextBox();
            search.Classes.Add("Search");
            search.Width = 200;
            search.VerticalAlignment = VerticalAlignment.Center;
            Localize(search, TextBox.WatermarkProperty, "SearchHere");
            // Two-way, so typing writes SearchText, which starts the view model's throttled
            // search.
            search.Bind(TextBox.TextProperty, new Binding("SearchText") { Mode = BindingMode.TwoWay });
            actions.Children.Add(search);

            var filter = new FilterButton { VerticalAlignment = VerticalAlignment.Center };
            filter.Bind(FilterButton.ActiveCountProperty, new Binding("FilterCashierVm.ActiveCount"));
            filter.Bind(FilterButton.ApplyCommandProperty, new Binding("FilterCashierVm.FilterButtonCommand"));
            filter.Bind(FilterButton.ResetCommandProperty, new Binding("FilterCashierVm.ClearButtonCommand"));
            // The fields find the page by walking the logical tree and take its view model's
            // FilterCashierVm as data context.
            var filterFields = new FilterCashierFields();
            filter.FilterContent = filterFields;
            filterFields.Bind(DataContextProperty, new Binding("DataContext.FilterCashierVm")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(CashierPage),
                    Tree = TreeType.Logical
                }
            });
            actions.Children.Add(filter);

            var newMovement = new Button();
            newMovement.Classes.Add("Primary");
            newMovement.Tag = "Encashier";
            newMovement.VerticalAlignment = VerticalAlignment.Center;
            Localize(newMovement, ContentControl.ContentProperty, "NewCashMovement");
            // Shown only when the permission converter grants the create permission.
            newMovement.Bind(IsVisibleProperty, CreatePermissionBinding("Permissions.Cashiers.Cashiers.Create"));
            newMovement.Flyout = BuildMovementMenu();
            actions.Children.Add(newMovement);

            var overflow = new ToolbarOverflow();
            var overflowActions = new StackPanel { Spacing = 0 };
            overflow.Actions = overflowActions;
            // Each action binds its command by name against the page's data context.
            overflowActions.Children.Add(CreateToolbarAction("SaveIcon", "ExportCommand", "Export"));
            overflowActions.Children.Add(CreateToolbarAction("ReceiptIcon", "ChequeDepositCommand", "ChequeDeposit"));
            overflowActions.Children.Add(CreateToolbarAction("CalenderIcon", "ChequesToPresentCommand", "ChequesToPresent"));
            overflowActions.Children.Add(CreateToolbarAction("ReceiptIcon", "ChequeDepositsCommand", "ChequeDeposits"));
            var columnsMenu = new ColumnsMenuSection();
            columnsMenu.Bind(ColumnsMenuSection.ColumnsProperty, new Binding("Columns"));
            overflowActions.Children.Add(columnsMenu);
            actions.Children.Add(overflow);

            return toolbar;
        }

        /// <summary>
        /// Each entry binds one of the view model's commands by name; the "-" headers act as menu
        /// separators.
        /// </summary>
        private static MenuFlyout BuildMovementMenu()
        {
            var menu = new MenuFlyout();
            menu.Items.Add(CreateMenuItem("Encaisser", "AddNewCashierCommand", "LightGreenBrush2", "GreenBrush3"));
            menu.Items.Add(CreateMenuItem("Decaisser", "AddNewCashierDeCommand", "LightRedBrush", "RedBrush3"));
            menu.Items.Add(CreateMenuItem("Debt", "AddNewDebtCommand", null, null));
            menu.Items.Add(new MenuItem { Header = "-" });
            menu.Items.Add(CreateMenuItem("Deposit", "AddDepositCommand", null, null));
            menu.Items.Add(CreateMenuItem("Withdrawal", "AddWithdrawalCommand", null, null));
            menu.Items.Add(new MenuItem { Header = "-" });
            menu.Items.Add(CreateMenuItem("CashCount", "OpenCashCountCommand", null, null));
            menu.Items.Add(CreateMenuItem("DayJournal", "OpenDayJournalCommand", null, null));
            menu.Items.Add(new MenuItem { Header = "-" });
            menu.Items.Add(CreateMenuItem("Initial", "AddNewInitialCommand", "BlueBackgroundBrush", "BlueBrush"));
            return menu;
        }

        /// <summary>
        /// A null brush key leaves that brush at the menu's default.
        /// </summary>
        private static MenuItem CreateMenuItem(string headerKey, string commandPath, string backgroundKey, string foregroundKey)
        {
            var item = new MenuItem();
            Localize(item, MenuItem.HeaderProperty, headerKey);
            item.Bind(MenuItem.CommandProperty, new Binding(commandPath));
            if (backgroundKey != null)
                item.Bind(TemplatedControl.BackgroundProperty, new DynamicResourceExtension(backgroundKey));
            if (foregroundKey != null)
                item.Bind(TemplatedControl.ForegroundProperty, new DynamicResourceExtension(foregroundKey));
            return item;
        }

        private ToolbarAction CreateToolbarAction(string iconKey, string commandPath, string textKey)
        {
            var action = new ToolbarAction();
            SetResource(action, ToolbarAction.IconProperty, iconKey);
            action.Bind(ToolbarAction.CommandProperty, new Binding(commandPath));
            Localize(action, ToolbarAction.TextProperty, textKey);
            return action;
        }

        private Panel BuildPageContent()
        {
            var content = new Panel();
            content.Children.Add(BuildCashierGrid());

            var emptyState = new EmptyState();
            // The "!" negation makes the state visible while the list is not loaded.
            emptyState.Bind(EmptyState.IsLoadingProperty, new Binding("!IsLoaded"));
            emptyState.Bind(EmptyState.ErrorProperty, new Binding("LoadErrorText"));
            // Negating the count shows the empty state only at 0 rows: with 0 it is visible, with
            // 3 hidden.
            emptyState.Bind(IsVisibleProperty, new Binding("!CashierList.Count"));
            Localize(emptyState, EmptyState.MessageProperty, "NoReceiptsTitle");
            Localize(emptyState, EmptyState.HintProperty, "NoReceiptsDescription");
            content.Children.Add(emptyState);

            var saveErrorBanner = new SaveErrorBanner();
            Grid.SetRowSpan(saveErrorBanner, 99);
            Grid.SetColumnSpan(saveErrorBanner, 99);
            content.Children.Add(saveErrorBanner);

            return content;
        }

        private DataGrid BuildCashierGrid()
        {
            // Read-only rows bound to CashierList, which is replaced on every load.
            var grid = new DataGrid();
            grid.Classes.Add("WideTable");
            grid.VerticalAlignment = VerticalAlignment.Stretch;
            grid.Bind(ListColumns.OptionsProperty, new Binding("Columns"));
            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.IsReadOnly = true;
            grid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            grid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            grid.Bind(DataGrid.ItemsSourceProperty, new Binding("CashierList"));

            var selection = new DataGridBehavior();
            // The behavior has no data context of its own: the page is the binding's source.
            Interaction.GetBehaviors(grid).Add(selection);
            // Two-way, so a row click sets SelectedCashier and opens the overview, and the view
            // model's reset to null clears the grid's selection.
            selection.Bind(DataGridBehavior.SelectedItemProperty, new Binding("DataContext.SelectedCashier") { Source = this, Mode = BindingMode.TwoWay });

            // Every row uses the template from CreateRowTemplate.
            grid.Styles.Add(new Style(x => x.OfType<DataGridRow>())
            {
                Setters = { new Setter(TemplatedControl.TemplateProperty, CreateRowTemplate()) }
            });

            // Star widths share the free width by weight: Project at 2.4 gets twice Amount's 1.2,
            // and the minimum width holds when space runs short.
            var amount = CreateTextColumn(1.2, 120, "Amount", "Amount",
                new Binding("Amount") { Mode = BindingMode.OneWay, Converter = FindConverter("CurrencyConverter") });
            amount.FontWeight = FontWeight.SemiBold;
            grid.Columns.Add(amount);

            grid.Columns.Add(CreateTextColumn(1.6, 120, "CashierEntityName", "CashierEntityName",
                new Binding("EntityName") { Mode = BindingMode.OneWay, Converter = FindConverter("OrDash") }));

            grid.Columns.Add(CreateTextColumn(1.1, 100, "PropertyLot", "Property",
                new Binding("PropertyName") { Mode = BindingMode.OneWay, Converter = FindConverter("OrDash") }));

            grid.Columns.Add(CreateTemplateColumn(0.9, 90, "Entity", "Entity", CreateEntityCellTemplate()));

            grid.Columns.Add(CreateTextColumn(1.1, 100, "Date", "Date",
                new Binding("Date") { Mode = BindingMode.OneWay, Converter = FindConverter("DateTimeToStringConverter") }));

            grid.Columns.Add(CreateTextColumn(2.4, 120, "Project", "Project", new Binding("Project.Name")));

            grid.Columns.Add(CreateTemplateColumn(1.2, 110, "Type", "Type", CreateTypeCellTemplate()));

            grid.Columns.Add(CreateTemplateColumn(1, 90, "Nature", "Nature", CreateNatureCellTemplate()));

            var actionsColumn = new DataGridTemplateColumn { Width = new DataGridLength(44) };
            actionsColumn.CellStyleClasses.Add("IsClickAbleElement");
            actionsColumn.CellStyleClasses.Add("Flush");
            // Visible only when the permission converter grants the update permission; the fixed
            // 44 width leaves room for the actions cell alone.
            actionsColumn.Bind(DataGridColumn.IsVisibleProperty, CreatePermissionBinding("Permissions.Cashiers.Cashiers.Update"));
            actionsColumn.CellTemplate = CreateActionsCellTemplate();
            grid.Columns.Add(actionsColumn);

            return grid;
        }

        private static DataGridTextColumn CreateTextColumn(double starWidth, double minWidth, string headerKey, string columnKey, Binding binding)
        {
            var column = new DataGridTextColumn
            {
                Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star),
                MinWidth = minWidth
            };
            Localize(column, DataGridColumn.HeaderProperty, headerKey);
            // The column key is the name under which ListColumns tracks the column against the
            // bound Columns options.
            ListColumns.SetKey(column, columnKey);
            column.Binding = binding;
            return column;
        }

        private static DataGridTemplateColumn CreateTemplateColumn(double starWidth, double minWidth, string headerKey, string columnKey, IDataTemplate cellTemplate)
        {
            var column = new DataGridTemplateColumn
            {
                Width = new DataGridLength(starWidth, DataGridLengthUnitType.Star),
                MinWidth = minWidth
            };
            Localize(column, DataGridColumn.HeaderProperty, headerKey);
            ListColumns.SetKey(column, columnKey);
            column.CellTemplate = cellTemplate;
            return column;
        }

        private Binding CreatePermissionBinding(string permission)
        {
            // The converter reads only the permission; the page is the source, as a grid column
            // has no data context of its own.
            return new Binding
            {
                Source = this,
                Converter = FindConverter("PermissionConverter"),
                ConverterParameter = permission
            };
        }

        private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // The extension may return a binding or a plain value, so both are handled.
            object value = new LanguageLocalizeExtension(key).ProvideValue(new LocalizeTarget(target, property));
            if (value is IBinding binding)
                target.Bind(property, binding);
            else
                target.SetValue(property, value);
        }

        private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // A missing key leaves the property at its current value instead of throwing.
            var value = FindStaticResource(key);
            if (value != null)
                target.SetValue(property, value);
        }

        private IValueConverter FindConverter(string key)
        {
            // Null when the key is missing or the resource is not a converter.
            return FindStaticResource(key) as IValueConverter;
        }

        private object FindStaticResource(string key)
        {
            // The page and its ancestors are searched first, then the application resources.
            if (this.TryFindResource(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.TryFindResource(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Gives the markup extension its target object and property when called from code.
        /// GetService returns this provider for any type it implements and null for every other
        /// type.
        /// </summary>
        private sealed class LocalizeTarget : IServiceProvider, IProvideValueTarget
        {
            public LocalizeTarget(object targetObject, object targetProperty)
            {
                TargetObject = targetObject;
                TargetProperty = targetProperty;
            }

            public object TargetObject { get; }

            public object TargetProperty { get; }

            public object GetService(Type serviceType)
            {
                return serviceType.IsInstanceOfType(this) ? this : null;
            }
        }
    }
}
