/*
 * Builds the project detail page's whole visual tree in code rather than loading markup.
 * InitializeComponent runs BuildLayout, which creates a DetailPageShell and fills its cover and
 * tab content. BuildCover calls BuildHeaderInfo, BuildStatusSelector and BuildHeaderActions, and
 * BuildTabs calls BuildOverview, CreateGallery and CreateTab. One NameScope is threaded through
 * every builder, and Named registers controls in it. It is attached to the page and completed only
 * after all builders have run. String bindings resolve against the page's DataContext, the
 * ProjectViewModel. Resources either come from a one-time lookup (SetResource) or from a binding
 * that follows resource changes (BindResource).
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using CytaVex.Apps.MVVM.Attributes;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Clients;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Documents;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Overview;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Suppliers;
using CytaVex.Modules.Promotions.Views.Project.Tabs.Treasury;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Promotions.Views.Project;

[RegisterView(typeof(ProjectViewModel))]
public partial class ProjectPage : ReactiveUserControl<ProjectViewModel>
{
    /// <summary>
    /// There is no markup to load: the entire tree comes from BuildLayout, so every control, name
    /// and binding of the page is defined in this class.
    /// </summary>
    private void InitializeComponent()
        => BuildLayout();

    private void BuildLayout()
    {
        // Shared by all builders below. Names must be registered before the scope is attached and
        // completed at the end of this method.
        var nameScope = new NameScope();
        // Negative margins let the page reach 20 px past its layout slot on the left and right and
        // 18 px above and below it.
        Margin = new Thickness(-20, -18, -20, -18);

        var shell = new DetailPageShell { HeaderOverCover = true };
        // The leading "!" negates the bound value, so the shell shows its loading state exactly
        // while IsLoaded is false.
        shell.Bind(DetailPageShell.IsLoadingProperty, new Binding("!IsLoaded"));
        shell.Bind(DetailPageShell.LoadErrorProperty, new Binding("LoadErrorText"));
        shell.Bind(DetailPageShell.RetryCommandProperty, new Binding("ReloadCommand"));
        // The same TabStrip value also feeds TabLayout.Options on the tab control built in
        // BuildTabs, so shell and tabs read one tab layout.
        shell.Bind(DetailPageShell.TabLayoutProperty, new Binding("TabStrip"));
        // The banner tells why a delete was refused (a programme with units sold or reserved).
        Content = new Panel { Children = { shell, new SaveErrorBanner() } };
        // Both builders register named controls into nameScope, so they must run before the scope
        // is attached and completed below.
        shell.Cover = BuildCover(nameScope);
        shell.PageContent = BuildTabs(nameScope);

        // Completing the scope closes it to further registrations, so any Named call has to happen
        // before this point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private Control BuildCover(INameScope nameScope)
    {
        // The fixed 186 px height with ClipToBounds crops the UniformToFill cover images to the
        // banner instead of letting them overflow.
        var coverRoot = Named(new Border
        {
            Height = 186,
            ClipToBounds = true,
            HorizontalAlignment = HorizontalAlignment.Stretch
        }, "CoverRoot", nameScope);

        // The change-cover button is hidden by default and shown only while the pointer is over
        // CoverRoot. Both selectors match by the name set through Named. The pointerover style is
        // added second, so it wins while both match.
        var hideChangeCover = new Style(x => x.OfType<Border>().Name("CoverRoot").Descendant().OfType<Button>().Class("ChangeCover"));
        hideChangeCover.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
        coverRoot.Styles.Add(hideChangeCover);
        var showChangeCover = new Style(x => x.OfType<Border>().Name("CoverRoot").Class(":pointerover").Descendant().OfType<Button>().Class("ChangeCover"));
        showChangeCover.Setters.Add(new Setter(Visual.IsVisibleProperty, true));
        coverRoot.Styles.Add(showChangeCover);

        var grid = new Grid();
        coverRoot.Child = grid;

        var defaultCover = new Image
        {
            Source = new Bitmap(AssetLoader.Open(new Uri("avares://CytaVex.Apps.MVVM/Assets/project_header.png"))),
            Stretch = Stretch.UniformToFill
        };
        // Exactly one of the two images is visible. The bundled default shows while CoverImage is
        // null, and the bound image shows once it is not.
        defaultCover.Bind(Visual.IsVisibleProperty, new Binding("CoverImage") { Converter = ObjectConverters.IsNull });
        grid.Children.Add(defaultCover);

        var cover = new Image();
        cover.Bind(Image.SourceProperty, new Binding("CoverImage"));
        cover.Stretch = Stretch.UniformToFill;
        // High-quality interpolation matters here because UniformToFill usually rescales the
        // project's own cover bitmap.
        RenderOptions.SetBitmapInterpolationMode(cover, BitmapInterpolationMode.HighQuality);
        cover.Bind(Visual.IsVisibleProperty, new Binding("CoverImage") { Converter = ObjectConverters.IsNotNull });
        grid.Children.Add(cover);

        var backButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 30,
            Height = 30
        };
        // BindResource makes the background follow resource changes such as a theme switch.
        // SetResource reads the corner radius once, at build time.
        BindResource(backButton, TemplatedControl.BackgroundProperty, "OverlayScrimBrush");
        SetResource(backButton, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        backButton.Padding = new Thickness(0);
        backButton.HorizontalContentAlignment = HorizontalAlignment.Center;
        backButton.VerticalContentAlignment = VerticalAlignment.Center;
        // The 32 px top and left offsets match the 32 px inset of the change-cover button and the
        // header row, so the cover controls line up.
        backButton.Margin = new Thickness(32, 32, 12, 12);
        backButton.Bind(Button.CommandProperty, new Binding("GoBackCommand"));
        SetLocalized(backButton, ToolTip.TipProperty, new LanguageLocalizeExtension("Back"));
        backButton.Content = new Viewbox
        {
            Width = 12,
            Height = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateIcon("ArrowPointLeftIcon", "WhiteBrush")
        };
        grid.Children.Add(backButton);

        // A 118 px gradient at the bottom of the 186 px cover darkens the area behind the white
        // header text. It starts at 68 px, below the back button, which ends at 32 + 30 = 62 px.
        // It is not hit-testable, so pointer input passes through to the controls under it.
        var scrim = new Border
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Height = 118,
            IsHitTestVisible = false
        };
        var scrimTop = new GradientStop { Offset = 0 };
        // Colours come from GetResourceObservable, so both stops update when the resources change.
        // The gradient runs from transparent at the top (offset 0) to the scrim colour at the
        // bottom (offset 1).
        scrimTop.Bind(GradientStop.ColorProperty, scrim.GetResourceObservable("TransparentBlackColor"));
        var scrimBottom = new GradientStop { Offset = 1 };
        scrimBottom.Bind(GradientStop.ColorProperty, scrim.GetResourceObservable("CoverScrimColor"));
        scrim.Background = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
            GradientStops = { scrimTop, scrimBottom }
        };
        grid.Children.Add(scrim);

        // The ChangeCover class is what the two CoverRoot styles above select on to hide and show
        // this button.
        var changeCoverButton = new Button { Classes = { "ChangeCover" } };
        BindResource(changeCoverButton, TemplatedControl.BackgroundProperty, "DarkTranslucentBrush");
        SetResource(changeCoverButton, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        SetResource(changeCoverButton, TemplatedControl.PaddingProperty, "PaddingSnug");
        changeCoverButton.VerticalAlignment = VerticalAlignment.Top;
        changeCoverButton.HorizontalAlignment = HorizontalAlignment.Right;
        changeCoverButton.Margin = new Thickness(0, 32, 32, 0);
        changeCoverButton.Bind(Button.CommandProperty, new Binding("ChangeCoverCommand"));
        var changeCoverText = new TextBlock();
        SetLocalized(changeCoverText, TextBlock.TextProperty, new LanguageLocalizeExtension("ChangeCover"));
        changeCoverText.Classes.Add("Meta");
        BindResource(changeCoverText, TextBlock.ForegroundProperty, "WhiteBrush");
        changeCoverButton.Content = changeCoverText;
        grid.Children.Add(changeCoverButton);

        // The star column gives the title block all the width the actions column does not need,
        // which is what lets the title trim with an ellipsis.
        var header = new Grid
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(32, 0, 32, 12),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        // Added after the scrim, so the header is drawn above the gradient.
        var headerInfo = BuildHeaderInfo(nameScope);
        Grid.SetColumn(headerInfo, 0);
        header.Children.Add(headerInfo);
        var headerActions = BuildHeaderActions();
        Grid.SetColumn(headerActions, 1);
        header.Children.Add(headerActions);
        grid.Children.Add(header);

        return coverRoot;
    }

    /// <summary>
    /// Lays out the title line and a horizontal meta row. The meta row holds the calendar toggle
    /// and date, the works chip, the late warning, the second chip, the calendar popup and the
    /// status selector, in that order.
    /// </summary>
    private Control BuildHeaderInfo(INameScope nameScope)
    {
        var info = new StackPanel();
        SetResource(info, StackPanel.SpacingProperty, "GapDefault");

        var title = new TextBlock();
        title.Bind(TextBlock.TextProperty, new Binding("Project.Name"));
        title.Classes.Add("Title");
        BindResource(title, TextBlock.ForegroundProperty, "WhiteBrush");
        // The title trims with an ellipsis rather than wrapping, so long project names keep the
        // header at one line.
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        info.Children.Add(title);

        var meta = new StackPanel { Orientation = Orientation.Horizontal };
        SetResource(meta, StackPanel.SpacingProperty, "GapTight");
        info.Children.Add(meta);

        // This toggle opens the calendar popup through the two-way IsChecked binding set up below;
        // it has no command of its own.
        var paymentCalendarButton = new ToggleButton();
        SetLocalized(paymentCalendarButton, ToolTip.TipProperty, new LanguageLocalizeExtension("PaymentCalendar"));
        Named(paymentCalendarButton, "PaymentCalendarButton", nameScope);
        paymentCalendarButton.IsChecked = false;
        paymentCalendarButton.Background = Brushes.Transparent;
        paymentCalendarButton.VerticalAlignment = VerticalAlignment.Center;
        paymentCalendarButton.VerticalContentAlignment = VerticalAlignment.Center;
        paymentCalendarButton.Margin = new Thickness(-7, 0, 0, 0);
        paymentCalendarButton.Content = new Viewbox
        {
            Width = 15,
            Child = CreateIcon("CalenderIcon", "WhiteBrush")
        };
        meta.Children.Add(paymentCalendarButton);

        var projectDate = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Classes = { "Meta" }
        };
        BindResource(projectDate, TextBlock.ForegroundProperty, "WhiteBrush");
        projectDate.Bind(TextBlock.TextProperty, new Binding("ProjectDatePlaceholder"));
        meta.Children.Add(projectDate);

        // CreateChip hides the chip whenever WorksProgressText is null or empty.
        meta.Children.Add(CreateChip("WorksProgressText", new DynamicResourceExtension("WhiteBrush")));

        var worksLate = new TextBlock();
        // The warning is shown only while IsWorksLate is true, and it uses the gold brush to stand
        // apart from the white meta text.
        worksLate.Bind(Visual.IsVisibleProperty, new Binding("IsWorksLate"));
        SetResource(worksLate, Layoutable.MarginProperty, "GapDefaultLeft");
        worksLate.VerticalAlignment = VerticalAlignment.Center;
        worksLate.Classes.Add("Meta");
        BindResource(worksLate, TextBlock.ForegroundProperty, "GoldBrush");
        worksLate.Bind(TextBlock.TextProperty, new Binding("WorksLateText"));
        meta.Children.Add(worksLate);

        // The view model supplies a resource key, not a brush, and the KeyToBrush converter from
        // the app resources maps it to a brush. If that resource is missing, the cast yields null
        // and the binding runs without a converter.
        meta.Children.Add(CreateChip("FgcmpiChipText", new Binding("FgcmpiChipFgKey")
        {
            Converter = FindAppResource("KeyToBrush") as IValueConverter
        }));

        var paymentCalendarPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = paymentCalendarButton
        };
        // The two-way binding to the toggle's IsChecked keeps both in step: a light-dismiss click
        // outside closes the popup and also unchecks the toggle.
        paymentCalendarPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = paymentCalendarButton,
            Mode = BindingMode.TwoWay
        });
        var upcomingPaymentCalendar = Named(new Calendar(), "UpcomingPaymentCalendar", nameScope);
        upcomingPaymentCalendar.IsTodayHighlighted = true;
        // Picking a date writes straight back to ProjectDate through the two-way binding, and the
        // single-date mode keeps that value to one date.
        upcomingPaymentCalendar.Bind(Calendar.SelectedDateProperty, new Binding("ProjectDate") { Mode = BindingMode.TwoWay });
        upcomingPaymentCalendar.SelectionMode = CalendarSelectionMode.SingleDate;
        BindResource(upcomingPaymentCalendar, TemplatedControl.BackgroundProperty, "AppCardBrush");
        paymentCalendarPopup.Child = upcomingPaymentCalendar;
        meta.Children.Add(paymentCalendarPopup);

        meta.Children.Add(BuildStatusSelector(nameScope));

        return info;
    }

    private Control BuildStatusSelector(INameScope nameScope)
    {
        // The styles are scoped to Borders inside this grid and keyed by class. Badge classes set
        // the background and the inherited text foreground, while the "ForDot" classes set only
        // the dot's background. For example, an Archived project gives the badge IsArchived
        // (GrayBackgroundBrush2 with GrayBrush2 text) and the dot IsArchivedForDot (GrayBrush2).
        var selector = new Grid();
        SetResource(selector, Layoutable.MarginProperty, "GapDefaultLeft");
        selector.VerticalAlignment = VerticalAlignment.Center;
        selector.Styles.Add(CreateStatusStyle("IsInProgress", "LightRedBrush", "RedBrush3"));
        selector.Styles.Add(CreateStatusStyle("IsArchived", "GrayBackgroundBrush2", "GrayBrush2"));
        selector.Styles.Add(CreateStatusStyle("IsCompletedForDot", "GreenBrush3", null));
        selector.Styles.Add(CreateStatusStyle("IsInProgressForDot", "RedBackgroundBrush", null));
        selector.Styles.Add(CreateStatusStyle("IsRetardedForDot", "BrownBrush", null));
        selector.Styles.Add(CreateStatusStyle("IsArchivedForDot", "GrayBrush2", null));

        var statusToggleButton = Named(new ToggleButton(), "StatusToggleButton", nameScope);
        statusToggleButton.Classes.Add("HasNoScale");
        statusToggleButton.Classes.Add("NoPadding");
        statusToggleButton.Background = Brushes.Transparent;
        statusToggleButton.VerticalAlignment = VerticalAlignment.Center;
        // The chain runs from IsStatusToggleOpen to the toggle's IsChecked and then to the popup's
        // IsOpen, all two-way. Setting IsStatusToggleOpen to false in the view model therefore
        // closes the status popup.
        statusToggleButton.Bind(ToggleButton.IsCheckedProperty, new Binding("IsStatusToggleOpen") { Mode = BindingMode.TwoWay });

        var statusBadge = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Height = 26
        };
        SetResource(statusBadge, Border.CornerRadiusProperty, "CornerRadiusControl");
        // Each StatusIs binding is true only when CurrentProjectStatus equals the given value, so
        // at most one of these classes is active for a single status.
        statusBadge.BindClass("IsInProgress", StatusIs(ProjectStatus.InProgress), null);
        statusBadge.BindClass("IsCompleted", StatusIs(ProjectStatus.Completed), null);
        statusBadge.BindClass("IsArchived", StatusIs(ProjectStatus.Archived), null);
        statusBadge.BindClass("IsRetarded", StatusIs(ProjectStatus.Retarded), null);

        var badgeContent = new StackPanel { Orientation = Orientation.Horizontal };
        SetResource(badgeContent, Layoutable.MarginProperty, "GapComfortableX");

        var statusDot = new Border
        {
            Height = 7,
            Width = 7,
            Opacity = 0.9,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetResource(statusDot, Border.CornerRadiusProperty, "CornerRadiusCircle");
        SetResource(statusDot, Layoutable.MarginProperty, "GapDefaultRight");
        statusDot.BindClass("IsInProgressForDot", StatusIs(ProjectStatus.InProgress), null);
        statusDot.BindClass("IsCompletedForDot", StatusIs(ProjectStatus.Completed), null);
        statusDot.BindClass("IsArchivedForDot", StatusIs(ProjectStatus.Archived), null);
        statusDot.BindClass("IsRetardedForDot", StatusIs(ProjectStatus.Retarded), null);
        badgeContent.Children.Add(statusDot);

        var statusText = new TextBlock { Classes = { "BodyStrong" }, Margin = new Thickness(0) };
        // The localisation extension takes a binding here instead of a fixed key, so the text is
        // the translation of whatever CurrentProjectStatus currently is.
        SetLocalized(statusText, TextBlock.TextProperty, new LanguageLocalizeExtension(new Binding("CurrentProjectStatus")));
        statusText.VerticalAlignment = VerticalAlignment.Center;
        statusText.TextAlignment = TextAlignment.Center;
        statusText.HorizontalAlignment = HorizontalAlignment.Center;
        badgeContent.Children.Add(statusText);

        statusBadge.Child = badgeContent;
        statusToggleButton.Content = statusBadge;
        selector.Children.Add(statusToggleButton);

        var statusPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = statusToggleButton
        };
        statusPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked")
        {
            Source = statusToggleButton,
            Mode = BindingMode.TwoWay
        });
        var statusCard = new Border();
        BindResource(statusCard, Border.BackgroundProperty, "AppCardBrush");
        SetResource(statusCard, Border.CornerRadiusProperty, "CornerRadiusSurface");
        // ClipToBounds keeps the list's items inside the card's rounded corners.
        statusCard.ClipToBounds = true;
        var statusList = new ItemsControl();
        statusList.Bind(ItemsControl.ItemsSourceProperty, new Binding("ProjectStatusTypes"));
        statusList.ItemsPanel = CreateStatusItemsPanel();
        statusList.ItemTemplate = CreateStatusItemTemplate();
        statusCard.Child = statusList;
        statusPopup.Child = statusCard;
        selector.Children.Add(statusPopup);

        return selector;
    }

    /// <summary>
    /// Builds the bottom-right action row: the AI menu button, the edit button, and an overflow
    /// menu holding the destructive delete action.
    /// </summary>
    private static Control BuildHeaderActions()
    {
        var actionsHost = new Grid { VerticalAlignment = VerticalAlignment.Bottom };
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        SetResource(actions, StackPanel.SpacingProperty, "GapTight");
        actionsHost.Children.Add(actions);

        var aiButton = new Button();
        // The AI button is visible only when AiMenu.HasAny is true.
        aiButton.Bind(Visual.IsVisibleProperty, new Binding("AiMenu.HasAny"));
        aiButton.Classes.Add("Secondary");
        SetResource(aiButton, Layoutable.MarginProperty, "GapTightRight");
        aiButton.VerticalAlignment = VerticalAlignment.Center;
        SetLocalized(aiButton, ContentControl.ContentProperty, new LanguageLocalizeExtension("AiActionsMenu"));
        var aiMenu = new MenuFlyout();
        // The flyout is not part of the visual tree, so aiButton is the binding's source. The
        // binding resolves the view model through the button's DataContext.
        aiMenu.Bind(MenuFlyout.ItemsSourceProperty, new Binding("DataContext.AiMenu.Entries") { Source = aiButton });
        // A MenuItem theme derived from the app's own MenuItem theme maps each entry's Title and
        // RunCommand onto the generated item. If the app has no such theme, BasedOn is null and
        // only these two setters apply.
        var aiMenuItemTheme = new ControlTheme(typeof(MenuItem))
        {
            BasedOn = FindAppResource(typeof(MenuItem)) as ControlTheme
        };
        aiMenuItemTheme.Setters.Add(new Setter(MenuItem.HeaderProperty, new Binding("Title")));
        aiMenuItemTheme.Setters.Add(new Setter(MenuItem.CommandProperty, new Binding("RunCommand")));
        aiMenu.ItemContainerTheme = aiMenuItemTheme;
        aiButton.Flyout = aiMenu;
        actions.Children.Add(aiButton);

        var editButton = new Button { Classes = { "HeaderAction" } };
        editButton.Bind(Button.CommandProperty, new Binding("EditProjectCommand"));
        SetLocalized(editButton, ToolTip.TipProperty, new LanguageLocalizeExtension("Edit"));
        editButton.Content = new Viewbox
        {
            Width = 14,
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateIcon("EditIcon", "WhiteBrush")
        };
        actions.Children.Add(editButton);

        var deleteAction = new ToolbarAction();
        SetResource(deleteAction, ToolbarAction.IconProperty, "TrashBinIcon");
        deleteAction.IsDestructive = true;
        deleteAction.Bind(ToolbarAction.CommandProperty, new Binding("DeleteProjectCommand"));
        SetLocalized(deleteAction, ToolbarAction.TextProperty, new LanguageLocalizeExtension("Delete"));
        // Delete sits in the overflow menu rather than the visible row, and IsDestructive marks it
        // as a destructive action.
        var overflowActions = new StackPanel { Spacing = 0 };
        overflowActions.Children.Add(deleteAction);
        actions.Children.Add(new ToolbarOverflow
        {
            VerticalAlignment = VerticalAlignment.Center,
            Actions = overflowActions
        });

        return actionsHost;
    }

    /// <summary>
    /// Each tab has a layout key (first argument), an icon resource and a localisation key;
    /// TabLayout.Options receives TabStrip. Each content control is built and named right here,
    /// while the page is built; CreateTab then wraps it in a LazyLoadingPanel.
    /// </summary>
    private static Control BuildTabs(INameScope nameScope)
    {
        var tabs = new ScrollableTabControl();
        tabs.Classes.Add("ContentHasNoMargin");
        tabs.Classes.Add("ButtonSpaceOnTheTopRightCorner");
        tabs.Margin = new Thickness(12, 12, 0, 8);
        tabs.Bind(TabLayout.OptionsProperty, new Binding("TabStrip"));

        var overviewTab = CreateTab("Overview", "OverviewIcon", "Overview", BuildOverview(nameScope));
        overviewTab.Height = 40;
        tabs.Items.Add(overviewTab);

        // The localisation keys "Appartments" and "Locaux" differ from the layout keys
        // "Apartments" and "Locals" and must match the language resources as written.
        tabs.Items.Add(CreateTab("Apartments", "BuildingIcon", "Appartments",
            Named(new ProjectApartmentTab(), "ApartmentsTab", nameScope)));
        tabs.Items.Add(CreateTab("Locals", "BuildingIcon", "Locaux",
            Named(new ProjectLocauxTab(), "ProjectLocauxTab", nameScope)));
        tabs.Items.Add(CreateTab("Parkings", "BuildingIcon", "Parkings",
            Named(new ProjectParkingTab(), "ProjectParkingsTab", nameScope)));

        // This tab's content is not a fixed control: the ModuleViewHost receives WorksVm, so it is
        // the only tab without a registered name.
        var worksHost = new ModuleViewHost();
        worksHost.Bind(ModuleViewHost.ViewModelProperty, new Binding("WorksVm"));
        tabs.Items.Add(CreateTab("Works", "BuildingIcon", "Works", worksHost));

        tabs.Items.Add(CreateTab("Suppliers", "UserTickedIcon", "Suppliers",
            Named(new ProjectSupplierTab(), "SupplierTab", nameScope)));
        tabs.Items.Add(CreateTab("Clients", "UserGroupIcon", "Clients",
            Named(new ProjectClientTab(), "ClientTab", nameScope)));

        var documentsTab = CreateTab("Documents", "DocumentFileIcon", "Documents",
            Named(new DocumentTab(), "DocumentTab", nameScope));
        // Both the content ("DocumentTab") and the TabItem itself ("DocumentsTab") are registered,
        // so the two names must stay distinct within the one scope.
        Named(documentsTab, "DocumentsTab", nameScope);
        tabs.Items.Add(documentsTab);

        var purchasesTab = CreateTab("Purchases", "SuitCaseIcon", "Purchases",
            Named(new ProjectPurchasesTab(), "PurchasesTab", nameScope));
        // A binding without a path passes the whole DataContext to PermissionConverter, together
        // with the permission string. The result decides whether the Purchases tab is available.
        purchasesTab.Bind(TabLayout.AvailableProperty, new Binding
        {
            Converter = FindAppResource("PermissionConverter") as IValueConverter,
            ConverterParameter = "Permissions.Achats.BonCommande.View"
        });
        tabs.Items.Add(purchasesTab);

        tabs.Items.Add(CreateTab("Treasury", "CashierIcon", "Treasury",
            Named(new ProjectTreasuryTab(), "TreasuryTab", nameScope)));

        return tabs;
    }

    private static Control BuildOverview(INameScope nameScope)
    {
        var scrollViewer = new ScrollViewer { Classes = { "HasPadding" } };
        SetResource(scrollViewer, Layoutable.MarginProperty, "GapComfortableLeft");

        // The first row is a fixed 40 px address row, followed by Auto rows for the description,
        // the galleries and the overview section. The columns split 651:435, so the picture
        // gallery gets about 60% of the width (651 / 1086 ≈ 0.6) and the plan gallery the rest.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("40,Auto,Auto,Auto"),
            ColumnDefinitions = new ColumnDefinitions("651*,435*")
        };
        scrollViewer.Content = grid;

        // The 20 px icon at 4 px from the left ends at 24 px, and the address text below starts at
        // 32 px, so both share row 0 without overlapping.
        var locationIcon = new Viewbox
        {
            Margin = new Thickness(4, 8, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            Width = 20,
            Child = CreateIcon("LocationIcon", null)
        };
        Grid.SetColumn(locationIcon, 0);
        Grid.SetRow(locationIcon, 0);
        grid.Children.Add(locationIcon);

        var address = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(32, 12, 0, 0),
            Classes = { "Body" }
        };
        Grid.SetColumn(address, 0);
        Grid.SetRow(address, 0);
        Grid.SetColumnSpan(address, 2);
        address.Bind(TextBlock.TextProperty, new Binding("Project.Address"));
        grid.Children.Add(address);

        var description = new StackPanel();
        Grid.SetColumn(description, 0);
        Grid.SetRow(description, 1);
        Grid.SetColumnSpan(description, 2);
        SetResource(description, Layoutable.MarginProperty, "GapTightLeft");
        SetResource(description, StackPanel.SpacingProperty, "GapTight");
        // The whole description block, title included, collapses when Project.Description is null
        // or empty.
        description.Bind(Visual.IsVisibleProperty, new Binding("Project.Description") { Converter = StringConverters.IsNotNullOrEmpty });
        var descriptionTitle = new TextBlock { Classes = { "BodyStrong" } };
        SetLocalized(descriptionTitle, TextBlock.TextProperty, new LanguageLocalizeExtension("Description"));
        description.Children.Add(descriptionTitle);
        var descriptionText = new TextBlock { Classes = { "Meta" }, TextWrapping = TextWrapping.Wrap };
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Project.Description"));
        description.Children.Add(descriptionText);
        grid.Children.Add(description);

        // Both galleries go into row 2; the first argument only picks the column, 0 for pictures
        // and 1 for plans.
        grid.Children.Add(CreateGallery(0, "Pictures", "GalleryImgName", "GalleryBtnName", "AddPictureCommand", "PictureClickCommand"));

        var planGallery = CreateGallery(1, "PlanPictures", "GalleryPlanName", "GalleryPlanBtnName", "AddPlanPictureCommand", "PlanPictureClickCommand");
        SetResource(planGallery, Layoutable.MarginProperty, "GapTightLeft");
        grid.Children.Add(planGallery);

        // No column is set, so the overview section starts in column 0 and spans both columns of
        // row 3.
        var overview = new OverviewTab();
        Grid.SetRow(overview, 3);
        Grid.SetColumnSpan(overview, 2);
        Named(overview, "OverviewTab", nameScope);
        grid.Children.Add(overview);

        return scrollViewer;
    }

    /// <summary>
    /// Builds a titled, fixed-height gallery for grid row 2. All view-model paths come in as
    /// strings, so one builder serves both the project pictures and the plan pictures.
    /// </summary>
    private static Grid CreateGallery(int column, string picturesPath, string titleKey, string buttonKey, string addCommandPath, string clickCommandPath)
    {
        var gallery = new Grid { Height = 180 };
        Grid.SetRow(gallery, 2);
        Grid.SetColumn(gallery, column);
        // The double negation turns Count into a boolean, so a count of 0 hides the gallery and
        // any positive count, such as 3, shows it.
        gallery.Bind(Visual.IsVisibleProperty, new Binding("!!" + picturesPath + ".Count"));
        // Of the fixed 180 px height, the Auto header row takes what it needs and the picture
        // strip gets the rest.
        gallery.RowDefinitions = new RowDefinitions("Auto,*");

        var header = new Grid
        {
            Margin = new Thickness(4, 0, 4, 8),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        Grid.SetRow(header, 0);

        var title = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            TextAlignment = TextAlignment.Left
        };
        Grid.SetColumn(title, 0);
        SetLocalized(title, TextBlock.TextProperty, new LanguageLocalizeExtension(titleKey));
        title.Classes.Add("BodyStrong");
        header.Children.Add(title);

        var addButton = new Button { Classes = { "NoPadding" }, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(addButton, 1);
        addButton.Bind(Button.CommandProperty, new Binding(addCommandPath));
        addButton.Background = Brushes.Transparent;
        var addText = new TextBlock();
        SetLocalized(addText, TextBlock.TextProperty, new LanguageLocalizeExtension(buttonKey));
        addText.FontWeight = FontWeight.Medium;
        BindResource(addText, TextBlock.ForegroundProperty, "BlueBrush");
        addButton.Content = addText;
        header.Children.Add(addButton);
        gallery.Children.Add(header);

        var pictures = new PicturesGallery();
        Grid.SetRow(pictures, 1);
        // The gallery gets the collection and the click command under the paths given by the
        // caller, for example "Pictures" and "PictureClickCommand".
        pictures.Bind(PicturesGallery.PicturesProperty, new Binding(picturesPath));
        pictures.Bind(PicturesGallery.PictureClickCommandProperty, new Binding(clickCommandPath));
        gallery.Children.Add(pictures);

        return gallery;
    }

    /// <summary>
    /// The key identifies the tab to TabLayout, separately from the header text. The icon is read
    /// once from the resources, while the header text is localised through SetLocalized.
    /// </summary>
    private static TabItem CreateTab(string key, string iconKey, string textKey, Control content)
    {
        var tab = new TabItem();
        TabLayout.SetKey(tab, key);
        var header = new TabHeader();
        SetResource(header, TabHeader.IconProperty, iconKey);
        SetLocalized(header, TabHeader.TextProperty, new LanguageLocalizeExtension(textKey));
        tab.Header = header;
        tab.Content = new LazyLoadingPanel { Content = content };
        return tab;
    }

    private static Border CreateChip(string textPath, IBinding foreground)
    {
        var chip = new Border();
        // The chip is hidden when its text is null or empty. The false fallback also hides it when
        // the path cannot be resolved, such as when there is no DataContext yet.
        chip.Bind(Visual.IsVisibleProperty, new Binding(textPath) { Converter = StringConverters.IsNotNullOrEmpty, FallbackValue = false });
        SetResource(chip, Layoutable.MarginProperty, "GapDefaultLeft");
        SetResource(chip, Decorator.PaddingProperty, "PaddingChip");
        SetResource(chip, Border.CornerRadiusProperty, "CornerRadiusSurface");
        chip.VerticalAlignment = VerticalAlignment.Center;
        BindResource(chip, Border.BackgroundProperty, "WhiteTranslucentBrush");

        var text = new TextBlock { Classes = { "Meta" } };
        text.Bind(TextBlock.ForegroundProperty, foreground);
        text.Bind(TextBlock.TextProperty, new Binding(textPath));
        chip.Child = text;
        return chip;
    }

    private static Style CreateStatusStyle(string className, string backgroundKey, string? foregroundKey)
    {
        // The selector matches any Border with the class inside the styled element. The foreground
        // is set through TextElement.ForegroundProperty, which TextBlocks inherit, so the badge's
        // text takes the colour without being styled directly.
        var style = new Style(x => x.OfType<Border>().Class(className));
        style.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension(backgroundKey)));
        // A null key means this style changes only the background, which is how the dot styles are
        // built.
        if (foregroundKey != null)
            style.Setters.Add(new Setter(TextElement.ForegroundProperty, new DynamicResourceExtension(foregroundKey)));
        return style;
    }

    /// <summary>
    /// A fresh binding is made for each use, because a binding instance is given to a single
    /// BindClass call. The EqualityConverter compares the current status with the enum value passed
    /// as the converter parameter.
    /// </summary>
    private static Binding StatusIs(ProjectStatus status) => new("CurrentProjectStatus")
    {
        Converter = FindAppResource("EqualityConverter") as IValueConverter,
        ConverterParameter = status
    };

    private static Path CreateIcon(string dataKey, string? fillKey)
    {
        var icon = new Path();
        // The geometry is read once from the resources, while the fill is a dynamic binding. A
        // null fill key leaves Fill unset, as for the location icon.
        SetResource(icon, Path.DataProperty, dataKey);
        icon.Stretch = Stretch.Uniform;
        if (fillKey != null)
            BindResource(icon, Shape.FillProperty, fillKey);
        return icon;
    }

    /// <summary>
    /// The Name also matters for styling: the CoverRoot selectors in BuildCover match on it.
    /// Registering a name that is already in the scope fails, so each name passed here must be
    /// unique.
    /// </summary>
    private static T Named<T>(T element, string name, INameScope nameScope) where T : StyledElement
    {
        element.Name = name;
        nameScope.Register(name, element);
        return element;
    }

    /// <summary>
    /// The lookup uses the application's current theme variant. It returns null when there is no
    /// application or the key is missing, so a stored null and a missing key look the same to
    /// callers.
    /// </summary>
    private static object? FindAppResource(object key) =>
        Application.Current is { } application && application.TryGetResource(key, application.ActualThemeVariant, out var value)
            ? value
            : null;

    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // If the key cannot be found, the property keeps its default value. A found value is a
        // snapshot that will not follow later resource changes, unlike BindResource.
        if (FindAppResource(key) is { } value)
            target.SetValue(property, value);
    }

    private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string key) =>
        target.Bind(property, new DynamicResourceExtension(key));

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, LanguageLocalizeExtension extension)
    {
        // ProvideValue is called without a service provider. A binding result is attached so the
        // property keeps updating, and any other result is set once as a fixed value.
        var value = extension.ProvideValue(null!);
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
