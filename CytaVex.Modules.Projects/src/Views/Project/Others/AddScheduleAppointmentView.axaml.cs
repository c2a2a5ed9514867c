/*
 * Builds the visual tree of a rounded white panel for entering a schedule appointment entirely in
 * code, with no markup loaded. PopulateLayout drives the construction. It places a header, a
 * separator, a scrolling list of labelled field rows and a Save/Cancel footer. CreateFieldRow
 * makes each labelled row, CreateSelector makes the badge-style toggle-and-popup pickers for
 * status and payment type, and AddBorderClassStyle colours those badges by class. Every value and
 * command reaches the panel through binding paths on the DataContext, so the view keeps no data of
 * its own beyond three shared converters in its resources and a NameScope that is filled during
 * construction and completed at the end.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using cytaVex.apps.MVVM.Behaviors;
using cytaVex.apps.MVVM.Extensions;
using cytaVex.Enums;
using cytaVex.Projects;

namespace cytaVex.Modules.Projects.Views.Project.Others
{
    public partial class AddScheduleAppointmentView : Border
    {
        /// <summary>
        /// Fills an existing view instance, and should run only once per view: the Resources.Add
        /// calls below would find their keys already present on a second run. The serviceProvider
        /// is passed to the converter factories and to every localization extension.
        /// </summary>
        private static void PopulateLayout(IServiceProvider serviceProvider, AddScheduleAppointmentView view)
        {
            // Collects the named toggle buttons while the tree is built. It is attached to the
            // view and completed only after the last registration.
            var nameScope = new NameScope();

            // Each converter is created once and shared by every binding below that needs it. This
            // keeps, for example, the date text box and the cheque row's visibility using the same
            // instances that are stored in Resources.
            var dateTimeToStringConverter = (IValueConverter)CreateDateTimeToStringConverter(serviceProvider);
            var equalityConverter = (IValueConverter)CreateEqualityConverter(serviceProvider);
            var culturedNumberConverter = (IValueConverter)CreateCulturedNumberConverter(serviceProvider);
            view.Resources.Add("DateTimeToStringConverter", dateTimeToStringConverter);
            view.Resources.Add("EqualityConverter", equalityConverter);
            view.Resources.Add("CulturedNumberConverter", culturedNumberConverter);

            view.Background = Brushes.White;
            view.CornerRadius = new CornerRadius(14, 14, 0, 0);
            // Soft shadow below the panel: 4 px downward offset, 25 px blur and 12% opacity.
            view.Effect = new DropShadowEffect
            {
                Color = Colors.Black,
                OffsetX = 0,
                OffsetY = 4,
                BlurRadius = 25,
                Opacity = 0.12
            };

            // Rows are a 50 px header, a 1 px separator, the fields area and a 48 px footer. With
            // the fixed 310 px height, the star row gets 310 - 50 - 1 - 48 = 211 px, and the
            // ScrollViewer placed in it scrolls once the fields need more.
            var rootGrid = new Grid
            {
                Height = 310,
                RowDefinitions = new RowDefinitions("50,1,*,48"),
                Margin = new Thickness(13, 9, 13, 9)
            };
            view.Child = rootGrid;

            // These styles sit on the root grid, so every TextBox and Button inside it gets a
            // corner radius of 8 unless a style with higher priority or a local value overrides
            // it.
            var textBoxStyle = new Style(x => x.OfType<TextBox>());
            textBoxStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)));
            rootGrid.Styles.Add(textBoxStyle);
            var buttonStyle = new Style(x => x.OfType<Button>());
            buttonStyle.Setters.Add(new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)));
            rootGrid.Styles.Add(buttonStyle);

            // Header with title and close button
            var headerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            Grid.SetRow(headerGrid, 0);
            rootGrid.Children.Add(headerGrid);

            var titleText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 16,
                FontWeight = FontWeight.Medium
            };
            Grid.SetColumn(titleText, 0);
            // The title comes from the "AddScheduleAppointment" localization key, applied either
            // as a binding or as a fixed value depending on what the extension returns.
            SetLocalized(titleText, TextBlock.TextProperty, new LanguageLocalizeExtension("AddScheduleAppointment"), serviceProvider);
            headerGrid.Children.Add(titleText);

            var closeButton = new Button
            {
                VerticalAlignment = VerticalAlignment.Center,
                Background = Brushes.Transparent
            };
            Grid.SetColumn(closeButton, 1);
            // Closing runs CloseCommand from the DataContext, the same command the Cancel button
            // uses.
            closeButton.Bind(Button.CommandProperty, new Binding("CloseCommand"));
            SetLocalized(closeButton, ToolTip.TipProperty, new LanguageLocalizeExtension("Close"), serviceProvider);
            closeButton.Content = new Viewbox
            {
                Height = 11,
                Child = new Path
                {
                    Data = FindStaticResource(view, "CloseIcon") as Geometry,
                    Stretch = Stretch.Uniform,
                    Fill = Brushes.Black
                }
            };
            headerGrid.Children.Add(closeButton);

            // The -13 horizontal margin cancels the root grid's 13 px side margins, so the line
            // runs the full width of the panel.
            var separator = new Border
            {
                Height = 1,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = new ImmutableSolidColorBrush(Color.Parse("#FFE6E6E6")),
                Margin = new Thickness(-13, 3, -13, 3)
            };
            Grid.SetRow(separator, 1);
            rootGrid.Children.Add(separator);

            // Horizontal scrolling is disabled so the field rows take the viewport width. The
            // vertical bar appears only when the fields overflow the star row.
            var scrollViewer = new ScrollViewer
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(0, 0, 0, 10)
            };
            Grid.SetRow(scrollViewer, 2);
            scrollViewer.Classes.Add("SmallBarAndPadding");
            rootGrid.Children.Add(scrollViewer);

            var fieldsPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                Spacing = 8,
                Margin = new Thickness(0, 10, 0, 0)
            };
            scrollViewer.Content = fieldsPanel;

            // Date
            var dateRow = CreateFieldRow("Date", serviceProvider, out _);
            fieldsPanel.Children.Add(dateRow);

            var dateInputGrid = new Grid();
            Grid.SetColumn(dateInputGrid, 1);
            dateRow.Children.Add(dateInputGrid);

            // The box is read-only, so its text changes only through the Date binding, normally
            // after a pick in the calendar popup. The converter turns the DateTime into display
            // text.
            var dateTextBox = new TextBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                IsReadOnly = true,
                FontWeight = FontWeight.Medium,
                Watermark = "MM/dd/yyyy"
            };
            dateTextBox.Classes.Add("HasIconOnRight");
            dateTextBox.Bind(TextBox.TextProperty, new Binding("Date")
            {
                Converter = dateTimeToStringConverter,
                Mode = BindingMode.TwoWay
            });
            dateInputGrid.Children.Add(dateTextBox);

            // The toggle shares the grid cell with the text box and is right-aligned with an 8 px
            // margin, so it sits over the right end of the box.
            var calendarSetButton = new ToggleButton
            {
                Name = "CalendarSetButton",
                Background = Brushes.Transparent,
                IsChecked = false,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Content = new Viewbox
                {
                    Width = 16,
                    Child = new Path
                    {
                        Data = FindStaticResource(view, "CalenderIcon") as Geometry,
                        Fill = Brushes.Black,
                        Stretch = Stretch.Uniform
                    }
                }
            };
            nameScope.Register("CalendarSetButton", calendarSetButton);
            dateInputGrid.Children.Add(calendarSetButton);

            var calendarPopup = new Popup
            {
                Placement = PlacementMode.Left,
                IsLightDismissEnabled = true,
                PlacementTarget = calendarSetButton
            };
            // The two-way link with the toggle's IsChecked means a click opens the popup. A light
            // dismiss closes it and writes false back, which unchecks the button.
            calendarPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
            {
                Source = calendarSetButton,
                Mode = BindingMode.TwoWay
            });
            var calendar = new Calendar { Background = Brushes.White };
            // The calendar binds the same Date path as the text box, so a picked date shows up in
            // the box through the date converter.
            calendar.Bind(Calendar.SelectedDateProperty, new Binding("Date") { Mode = BindingMode.TwoWay });
            calendarPopup.Child = calendar;
            dateInputGrid.Children.Add(calendarPopup);

            // Amount
            var amountRow = CreateFieldRow("Amount", serviceProvider, out _);
            fieldsPanel.Children.Add(amountRow);

            var amountTextBox = new TextBox { IsReadOnly = false };
            Grid.SetColumn(amountTextBox, 1);
            // With the LostFocus trigger, typed text is converted and written to Amount only when
            // focus leaves the box, not on every keystroke.
            amountTextBox.Bind(TextBox.TextProperty, new Binding("Amount")
            {
                Converter = culturedNumberConverter,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                Mode = BindingMode.TwoWay
            });
            amountTextBox.Classes.Add("CurrencyTextBox");
            // The input filter is set to the Decimal numeric type for this box.
            TextInputFilterBehavior.SetNumericType(amountTextBox, NumericType.Decimal);
            SetLocalized(amountTextBox, TextBox.WatermarkProperty, new LanguageLocalizeExtension("Amount"), serviceProvider);
            amountTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            amountRow.Children.Add(amountTextBox);

            // Percentage
            var percentageRow = CreateFieldRow("Percentage", serviceProvider, out _);
            fieldsPanel.Children.Add(percentageRow);

            var percentageTextBox = new TextBox();
            Grid.SetColumn(percentageTextBox, 1);
            // Percentage has no converter, so the raw text and the source value meet through the
            // binding system's default conversion.
            percentageTextBox.Bind(TextBox.TextProperty, new Binding("Percentage") { Mode = BindingMode.TwoWay });
            percentageTextBox.IsReadOnly = false;
            percentageTextBox.Classes.Add("PercentageTextBox");
            TextInputFilterBehavior.SetNumericType(percentageTextBox, NumericType.Decimal);
            SetLocalized(percentageTextBox, TextBox.WatermarkProperty, new LanguageLocalizeExtension("Percentage"), serviceProvider);
            percentageTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            percentageRow.Children.Add(percentageTextBox);

            // Status
            var statusRow = CreateFieldRow("Status", serviceProvider, out _);
            fieldsPanel.Children.Add(statusRow);

            // Builds a pill for Status with one class per PaymentStatus choice. Its popup opens
            // above the toggle, left edges aligned, and lists the items from StatusTypes.
            var statusSelector = CreateSelector(
                view,
                nameScope,
                serviceProvider,
                equalityConverter,
                "ScheduleAppointmentStatusToggleButton",
                "IsStatusToggleOpen",
                "Status",
                new (string, object)[]
                {
                    ("IsPending", PaymentStatus.Pending),
                    ("IsPaid", PaymentStatus.Paid)
                },
                PlacementMode.TopEdgeAlignedLeft,
                "StatusTypes",
                () => CreateStatusItemsPanel(serviceProvider) as Panel,
                () => CreateStatusItemTemplate(serviceProvider) as Control);
            // Pill classes set both a background and a text brush. The "ForDot" classes used on
            // the small dot set only a background.
            AddBorderClassStyle(view, statusSelector, "IsPending", "LightRedBrush", "RedBrush3");
            AddBorderClassStyle(view, statusSelector, "IsPaid", "LightGreenBrush2", "GreenBrush3");
            AddBorderClassStyle(view, statusSelector, "IsPendingForDot", "RedBrush3");
            AddBorderClassStyle(view, statusSelector, "IsPaidForDot", "GreenBrush3");
            statusRow.Children.Add(statusSelector);

            // Payment type
            var typeRow = CreateFieldRow("Type", serviceProvider, out _);
            fieldsPanel.Children.Add(typeRow);

            // Same pattern as the status selector, with four PaymentType choices. The popup opens
            // below the toggle and lists the items from PaymentTypes.
            var paymentTypeSelector = CreateSelector(
                view,
                nameScope,
                serviceProvider,
                equalityConverter,
                "ScheduleAppointmentPaymentTypeToggleButton",
                "IsPaymentTypeToggleOpen",
                "PaymentType",
                new (string, object)[]
                {
                    ("IsCash", PaymentType.Cash),
                    ("IsCredit", PaymentType.Credit),
                    ("IsCheque", PaymentType.Cheque),
                    ("IsTransfer", PaymentType.Transfer)
                },
                PlacementMode.BottomEdgeAlignedLeft,
                "PaymentTypes",
                () => CreatePaymentTypeItemsPanel(serviceProvider) as Panel,
                () => CreatePaymentTypeItemTemplate(serviceProvider) as Control);
            AddBorderClassStyle(view, paymentTypeSelector, "IsCash", "LightGreenBrush2", "GreenBrush3");
            AddBorderClassStyle(view, paymentTypeSelector, "IsCredit", "LightRedBrush", "RedBrush3");
            AddBorderClassStyle(view, paymentTypeSelector, "IsCheque", "BrownBackgroundBrush", "BrownBrush");
            AddBorderClassStyle(view, paymentTypeSelector, "IsTransfer", "GrayBackgroundBrush2", "GrayBrush2");
            AddBorderClassStyle(view, paymentTypeSelector, "IsCashForDot", "GreenBrush3");
            AddBorderClassStyle(view, paymentTypeSelector, "IsCreditForDot", "RedBrush3");
            AddBorderClassStyle(view, paymentTypeSelector, "IsChequeForDot", "BrownBrush");
            AddBorderClassStyle(view, paymentTypeSelector, "IsTransferForDot", "GrayBrush2");
            typeRow.Children.Add(paymentTypeSelector);

            // Cheque reference, only shown for cheque payments
            var chequeRow = CreateFieldRow("ChequeReference", serviceProvider, out var chequeLabel);
            // The row is shown only while the equality converter, given PaymentType.Cheque as its
            // parameter, yields true for the current PaymentType.
            chequeRow.Bind(Visual.IsVisibleProperty, new Binding("PaymentType")
            {
                Converter = equalityConverter,
                ConverterParameter = PaymentType.Cheque
            });
            // Wrapping lets a long localized label fit the fixed 100 px label column instead of
            // being cut off.
            chequeLabel.TextWrapping = TextWrapping.WrapWithOverflow;
            fieldsPanel.Children.Add(chequeRow);

            var chequeTextBox = new TextBox();
            Grid.SetColumn(chequeTextBox, 1);
            // No mode is set here; TextBox.Text binds two-way by default, so edits still reach
            // ChequeReference.
            chequeTextBox.Bind(TextBox.TextProperty, new Binding("ChequeReference"));
            chequeTextBox.IsReadOnly = false;
            SetLocalized(chequeTextBox, TextBox.WatermarkProperty, new LanguageLocalizeExtension("WriteTheChequeReference"), serviceProvider);
            chequeTextBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            chequeRow.Children.Add(chequeTextBox);

            // Footer buttons
            var buttonsPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Stretch,
                Spacing = 8,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 2)
            };
            // The footer goes in the fixed 48 px last row, right-aligned, with the two buttons
            // side by side 8 px apart.
            Grid.SetRow(buttonsPanel, 3);
            rootGrid.Children.Add(buttonsPanel);

            var saveButton = new Button
            {
                Padding = new Thickness(14, 0, 14, 0),
                Margin = new Thickness(0),
                Background = new ImmutableSolidColorBrush(Color.Parse("#FF1794E0")),
                BorderBrush = Brushes.Transparent,
                Foreground = Brushes.White,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // Save runs SaveCommand on the DataContext. Whether the button is enabled follows that
            // command's CanExecute.
            saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
            SetLocalized(saveButton, ContentControl.ContentProperty, new LanguageLocalizeExtension("Save"), serviceProvider);
            saveButton.FontWeight = FontWeight.Medium;
            saveButton.FontSize = 14;
            saveButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            saveButton.VerticalContentAlignment = VerticalAlignment.Center;
            buttonsPanel.Children.Add(saveButton);

            var cancelButton = new Button
            {
                Padding = new Thickness(14, 0, 14, 0),
                Margin = new Thickness(0),
                Background = Brushes.Transparent,
                BorderBrush = new ImmutableSolidColorBrush(Color.Parse("#FFE5E7EB")),
                BorderThickness = new Thickness(1),
                Foreground = Brushes.Black,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // Cancel shares CloseCommand with the header's close button, so both ways out behave
            // the same.
            cancelButton.Bind(Button.CommandProperty, new Binding("CloseCommand"));
            SetLocalized(cancelButton, ContentControl.ContentProperty, new LanguageLocalizeExtension("Cancel"), serviceProvider);
            cancelButton.FontWeight = FontWeight.Medium;
            cancelButton.FontSize = 14;
            cancelButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            cancelButton.VerticalContentAlignment = VerticalAlignment.Center;
            buttonsPanel.Children.Add(cancelButton);

            // The scope is attached only after every toggle has been registered. Completing it
            // marks the set of names as final, so lookups can rely on it.
            NameScope.SetNameScope(view, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Returns a two-column grid: a fixed 100 px column holding the localized label and a star
        /// column left empty for the caller's input, which goes in column 1. The label is passed
        /// out so a caller can adjust it, as the cheque row does with wrapping.
        /// </summary>
        private static Grid CreateFieldRow(string labelKey, IServiceProvider serviceProvider, out TextBlock label)
        {
            var row = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center,
                ColumnDefinitions = new ColumnDefinitions("100,*")
            };
            label = new TextBlock();
            Grid.SetColumn(label, 0);
            SetLocalized(label, TextBlock.TextProperty, new LanguageLocalizeExtension(labelKey), serviceProvider);
            row.Children.Add(label);
            return row;
        }

        /// <summary>
        /// Builds a column-1 grid holding a pill-shaped toggle that shows the current value at
        /// valuePath, plus a popup listing items from itemsPath. The toggle's checked state is
        /// two-way bound to isOpenPath, so the DataContext can open or close the list. Each choice
        /// pairs a class name with the value that turns that class on.
        /// </summary>
        private static Grid CreateSelector(
            AddScheduleAppointmentView view,
            NameScope nameScope,
            IServiceProvider serviceProvider,
            IValueConverter equalityConverter,
            string toggleName,
            string isOpenPath,
            string valuePath,
            (string ClassName, object Value)[] choices,
            PlacementMode placement,
            string itemsPath,
            Func<Panel?> itemsPanel,
            Func<Control?> itemTemplate)
        {
            var selectorGrid = new Grid { HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetColumn(selectorGrid, 1);

            var toggleButton = new ToggleButton
            {
                Name = toggleName,
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            // Registered under toggleName in the shared scope, so the names given to the two
            // selectors must differ.
            nameScope.Register(toggleName, toggleButton);
            toggleButton.Classes.Add("HasNoScale");
            toggleButton.Classes.Add("NoPadding");
            toggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding(isOpenPath) { Mode = BindingMode.TwoWay });

            var badge = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 26,
                CornerRadius = new CornerRadius(12)
            };
            // Each choice adds a class that is on while the value at valuePath equals that
            // choice's value. For example, Status equal to PaymentStatus.Paid turns on "IsPaid",
            // which matches the Border style added later by AddBorderClassStyle.
            foreach (var choice in choices)
            {
                BindEqualityClass(badge, choice.ClassName, valuePath, equalityConverter, choice.Value);
            }
            toggleButton.Content = badge;

            var badgePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(12, 0, 12, 0)
            };
            badge.Child = badgePanel;

            var dot = new Border
            {
                Height = 7,
                Width = 7,
                Opacity = 0.9,
                VerticalAlignment = VerticalAlignment.Center,
                CornerRadius = new CornerRadius(100),
                Margin = new Thickness(0, 0, 7, 0)
            };
            // The dot gets the same classes with a "ForDot" suffix, such as "IsPaidForDot". It
            // therefore picks up the background-only style rather than the pill's
            // background-and-text style.
            foreach (var choice in choices)
            {
                BindEqualityClass(dot, choice.ClassName + "ForDot", valuePath, equalityConverter, choice.Value);
            }
            badgePanel.Children.Add(dot);

            var valueText = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0)
            };
            // The extension is given a Binding to valuePath instead of a fixed key, so the shown
            // text follows the current value through localization.
            SetLocalized(valueText, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding(valuePath)), serviceProvider);
            valueText.VerticalAlignment = VerticalAlignment.Center;
            valueText.TextAlignment = TextAlignment.Center;
            valueText.HorizontalAlignment = HorizontalAlignment.Center;
            badgePanel.Children.Add(valueText);

            selectorGrid.Children.Add(toggleButton);

            var popup = new Popup
            {
                Placement = placement,
                IsLightDismissEnabled = true,
                PlacementTarget = toggleButton
            };
            // Same toggle-to-popup two-way link as the calendar: a light dismiss writes false back
            // to IsChecked, and from there to isOpenPath.
            popup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
            {
                Source = toggleButton,
                Mode = BindingMode.TwoWay
            });

            var popupBorder = new Border
            {
                Background = Brushes.White,
                CornerRadius = new CornerRadius(10),
                ClipToBounds = true
            };
            popup.Child = popupBorder;

            var itemsControl = new ItemsControl();
            itemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            // The factory runs whenever the ItemsControl needs a panel. A null result leaves the
            // choice of panel to the ItemsControl.
            itemsControl.ItemsPanel = new FuncTemplate<Panel?>(itemsPanel);
            // The template ignores the item and the parameter and calls itemTemplate() for every
            // item. The returned control reads its values through the DataContext the ItemsControl
            // gives each item.
            itemsControl.ItemTemplate = new FuncDataTemplate<object>((_, _) => itemTemplate());
            popupBorder.Child = itemsControl;

            selectorGrid.Children.Add(popup);
            return selectorGrid;
        }

        /// <summary>
        /// Adds a binding that switches className on the target while the converted value of path,
        /// given parameter, is true.
        /// </summary>
        private static void BindEqualityClass(StyledElement target, string className, string path, IValueConverter converter, object parameter)
        {
            target.BindClass(className, new Binding(path)
            {
                Converter = converter,
                ConverterParameter = parameter
            }, null);
        }

        /// <summary>
        /// Styles any Border carrying className inside host with the background resource. When a
        /// foreground key is given, it also sets the inherited TextElement.Foreground, which
        /// reaches the TextBlock inside the pill. Scoping the style to host keeps each selector's
        /// colours separate.
        /// </summary>
        private static void AddBorderClassStyle(AddScheduleAppointmentView view, StyledElement host, string className, string backgroundKey, string? foregroundKey = null)
        {
            var style = new Style(x => x.OfType<Border>().Class(className));
            // If the resource is not found, FindStaticResource returns null and the setter applies
            // a null background.
            style.Setters.Add(new Setter(Border.BackgroundProperty, FindStaticResource(view, backgroundKey)));
            if (foregroundKey != null)
            {
                style.Setters.Add(new Setter(TextElement.ForegroundProperty, FindStaticResource(view, foregroundKey)));
            }
            host.Styles.Add(style);
        }

        /// <summary>
        /// ProvideValue can return either a binding or a plain value. A binding is attached so the
        /// property updates with the source, and any other result is set once as a local value.
        /// </summary>
        private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, LanguageLocalizeExtension extension, IServiceProvider serviceProvider)
        {
            var value = extension.ProvideValue(serviceProvider);
            if (value is IBinding binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }

        /// <summary>
        /// Looks up a resource first from the view, then from the current Application. The view may
        /// not yet be attached to a tree while it is being built, so the application fallback can
        /// be the only place the key is found. Returns null when neither has it.
        /// </summary>
        private static object? FindStaticResource(AddScheduleAppointmentView view, string key)
        {
            if (view.TryFindResource(key, out var value))
            {
                return value;
            }

            // The Application.Current null check covers cases where no application instance
            // exists, in which lookup simply yields null.
            return Application.Current != null && Application.Current.TryGetResource(key, null, out value) ? value : null;
        }
    }
}
