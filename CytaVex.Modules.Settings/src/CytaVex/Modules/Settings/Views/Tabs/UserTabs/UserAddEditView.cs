/*
 * Builds the user add/edit form entirely in code. InitializeComponent stacks a header and an
 * editor in a two-row grid. It registers the named toggles in a NameScope, then attaches and
 * completes that scope. Controls bind by path string to the inherited DataContext, for example
 * IsEditing, SelectedUser.*, Picture.*, Roles, SaveCommand and CloseCommand. Three helpers supply
 * values: SetStaticResource reads an application resource once, SetDynamicResource binds to a
 * resource observable that follows resource changes, and Localize runs LanguageLocalizeExtension
 * through a small value-target provider. Password reveal and the roles popup bind to their toggle
 * buttons by setting the binding Source rather than going through the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.ReactiveUI;
using Avalonia.Svg.Skia;
using CytaVex.Apps;
using CytaVex.Apps.MVVM.Behaviors;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using ReactiveUI;
using System;
using System.Globalization;
using Path = Avalonia.Controls.Shapes.Path;

namespace CytaVex.Modules.Settings.Views.Tabs.UserTabs;

public partial class UserAddEditView : ReactiveUserControl<UserAddEditViewModel>
{
    /// <summary>
    /// The avares URI string is turned into an SvgSource when CreatePictureButton builds the
    /// placeholder image.
    /// </summary>
    private const string UploadPictureIconUri = "avares://CytaVex.Apps.MVVM/Assets/upload_profile_picture.svg";

    /// <summary>
    /// The scope is created first because CreateEditor's helpers register toggles into it while the
    /// tree is built. SetNameScope and Complete run only after every registration. Once Complete
    /// runs, the scope accepts no further registrations.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        VerticalAlignment = VerticalAlignment.Stretch;
        SetStaticResource(this, WidthProperty, "PanelWidthShort");
        Name = "UserAddEditPage";
        nameScope.Register("UserAddEditPage", this);
        Classes.Add("EditorForm");
        Classes.Add("FormActions");

        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        layout.Children.Add(CreateHeader());
        layout.Children.Add(CreateEditor(nameScope));

        var root = new Grid();
        root.Children.Add(layout);
        Content = root;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Both titles sit in column 0 with opposite IsEditing bindings, so only one of them shows at a
    /// time. The close button takes the Auto column on the right.
    /// </summary>
    private static Grid CreateHeader()
    {
        // A Transparent brush, unlike a null background, makes the empty parts of the header grid
        // take pointer input.
        var header = new Grid
        {
            Background = Brushes.Transparent,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Row 0 is the Auto row of the layout grid, so the header takes only the height it needs.
        Grid.SetRow(header, 0);
        SetStaticResource(header, MarginProperty, "GapSectionBottom");

        // The leading "!" in the path makes Avalonia negate the bound boolean. AddUser therefore
        // shows while IsEditing is false.
        header.Children.Add(CreateTitle("AddUser", "!IsEditing"));
        header.Children.Add(CreateTitle("EditUser", "IsEditing"));

        // The Viewbox scales the icon geometry to a height of 12 regardless of the geometry's own
        // size.
        var closeButton = new Button
        {
            Content = new Viewbox { Height = 12, Child = CreateIcon("CloseIcon") }
        };
        closeButton.Classes.Add("PanelClose");
        Grid.SetColumn(closeButton, 1);
        Localize(closeButton, ToolTip.TipProperty, "ClosePopup");
        // The footer's cancel command binds to this same CloseCommand, so both controls run the
        // same command.
        closeButton.Bind(Button.CommandProperty, new Binding("CloseCommand"));
        header.Children.Add(closeButton);

        return header;
    }

    /// <summary>
    /// textKey is the localization key and visibilityPath is a binding path, which may be negated
    /// with "!".
    /// </summary>
    private static TextBlock CreateTitle(string textKey, string visibilityPath)
    {
        var title = new TextBlock { Margin = new Thickness(16, 16, 0, 0) };
        title.Classes.Add("Title");
        Grid.SetColumn(title, 0);
        Localize(title, TextBlock.TextProperty, textKey);
        title.Bind(IsVisibleProperty, new Binding(visibilityPath));
        return title;
    }

    /// <summary>
    /// The editor fills the star row of the layout. Its own row 0 holds the scrolling form and its
    /// row 1 holds the footer. The save error border also goes into row 0, where it overlays the
    /// bottom of the scroll viewer.
    /// </summary>
    private Grid CreateEditor(NameScope nameScope)
    {
        var editor = new Grid
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(16, 0, 16, 16)
        };
        Grid.SetRow(editor, 1);

        // The editor has a right margin of 16, and the margin of -15 pulls the scroll viewer out
        // to 1 px from the editor's outer edge. The form's right margin of 24 keeps the fields
        // clear of the scroll bar.
        var scrollViewer = new ScrollViewer
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(0, 0, -15, 8)
        };
        Grid.SetRow(scrollViewer, 0);
        // A double stored under ScrollBarSize in this viewer's resources takes precedence over
        // outer resources for lookups inside this viewer.
        scrollViewer.Resources.Add("ScrollBarSize", 9d);

        var form = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 24, 8)
        };
        SetStaticResource(form, StackPanel.SpacingProperty, "GapDefault");

        // The order of these Add calls is the order in which the fields appear from top to bottom.
        form.Children.Add(CreatePictureButton());
        form.Children.Add(CreateTextField("FirstName", "SelectedUser.Name"));
        form.Children.Add(CreateTextField("LastName", "SelectedUser.Surname"));
        form.Children.Add(CreateTextField("Username", "SelectedUser.UserName"));
        form.Children.Add(CreateTextField("Email", "SelectedUser.EmailAddress"));
        // Both password fields bind their visibility to !IsEditing, so they are present only when
        // a new user is being added.
        form.Children.Add(CreatePasswordField(nameScope));
        form.Children.Add(CreateConfirmPasswordField(nameScope));
        form.Children.Add(CreateActiveSwitch());
        form.Children.Add(CreateBirthDateField());
        form.Children.Add(CreateRolesField(nameScope));
        form.Children.Add(CreatePhoneField());
        // Sex options render through CreateSexItemTemplate. Language passes null, which leaves the
        // ComboBox with its default item rendering.
        form.Children.Add(CreateComboField("Sex", "SexOptions", "SelectedUser.Sex", CreateSexItemTemplate()));
        form.Children.Add(CreateComboField("Language", "LanguageOptions", "SelectedUser.Language", null));

        scrollViewer.Content = form;
        editor.Children.Add(scrollViewer);
        editor.Children.Add(CreateSaveErrorBorder());
        editor.Children.Add(CreateFooter());

        return editor;
    }

    /// <summary>
    /// The photo and the upload placeholder share one Grid cell, with opposite visibility bindings
    /// on Picture.IsSet. Clicking anywhere in the circle runs Picture.UploadCommand.
    /// </summary>
    private static Button CreatePictureButton()
    {
        var picture = new Image
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Stretch = Stretch.UniformToFill,
            ClipToBounds = true
        };
        picture.Bind(IsVisibleProperty, new Binding("Picture.IsSet"));
        // UniformToFill usually scales the bound image down to 92x92, and high-quality
        // interpolation makes that scaling less jagged.
        RenderOptions.SetBitmapInterpolationMode(picture, BitmapInterpolationMode.HighQuality);
        picture.Bind(Image.SourceProperty, new Binding("Picture.Image"));

        var placeholder = new Image
        {
            Height = 30,
            Width = 30,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = new SvgImage
            {
                Source = (SvgSource?)new SvgSourceTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, UploadPictureIconUri)
            }
        };
        placeholder.Bind(IsVisibleProperty, new Binding("!Picture.IsSet"));

        // ClipToBounds on the 92x92 frame keeps the overflow that UniformToFill produces from
        // drawing outside the frame.
        var frame = new Border
        {
            Height = 92,
            Width = 92,
            ClipToBounds = true,
            Child = new Grid { Children = { picture, placeholder } }
        };
        SetDynamicResource(frame, Border.BackgroundProperty, "GrayBackgroundBrush2");
        SetStaticResource(frame, Border.CornerRadiusProperty, "CornerRadiusCircle");

        var button = new Button
        {
            Background = Brushes.Transparent,
            Content = frame
        };
        button.Classes.Add("NoPadding");
        button.Bind(Button.CommandProperty, new Binding("Picture.UploadCommand"));
        SetStaticResource(button, MarginProperty, "GapComfortableBottom");
        Localize(button, ToolTip.TipProperty, "AddProfilePicture");

        return button;
    }

    /// <summary>
    /// Shared container for a label and its input, spaced by the GapTight resource. Callers pass
    /// Top or Stretch for its vertical alignment.
    /// </summary>
    private static StackPanel CreateFieldPanel(VerticalAlignment alignment)
    {
        var panel = new StackPanel { VerticalAlignment = alignment };
        SetStaticResource(panel, StackPanel.SpacingProperty, "GapTight");
        return panel;
    }

    /// <summary>
    /// The label is built from separate Runs so that only the asterisk takes RedBrush2 and the
    /// localized text keeps the default foreground. Optional fields get just the text.
    /// </summary>
    private static TextBlock CreateLabel(string textKey, bool isRequired)
    {
        var label = new TextBlock();

        var text = new Run();
        Localize(text, Run.TextProperty, textKey);
        label.Inlines!.Add(text);

        if (isRequired)
        {
            // The string overload of Add inserts the text as a plain run between the label text
            // and the asterisk.
            label.Inlines.Add(" ");
            var requiredMark = new Run { Text = "*" };
            SetDynamicResource(requiredMark, TextElement.ForegroundProperty, "RedBrush2");
            label.Inlines.Add(requiredMark);
        }

        return label;
    }

    private static TextBlock CreateCaption(string textKey)
    {
        var caption = new TextBlock();
        caption.Classes.Add("Meta");
        Localize(caption, TextBlock.TextProperty, textKey);
        return caption;
    }

    /// <summary>
    /// Every field built here is marked required, and the same key localizes both the label and the
    /// watermark.
    /// </summary>
    private static StackPanel CreateTextField(string textKey, string textPath)
    {
        var field = CreateFieldPanel(VerticalAlignment.Top);
        field.Children.Add(CreateLabel(textKey, true));

        var textBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        textBox.Bind(TextBox.TextProperty, new Binding(textPath));
        Localize(textBox, TextBox.WatermarkProperty, textKey);
        field.Children.Add(textBox);

        return field;
    }

    /// <summary>
    /// The eye toggle is added after the password box in the same Grid cell. It therefore draws on
    /// top, aligned to the top right, over the box's right edge, where the HasIconOnRight class is
    /// applied.
    /// </summary>
    private static StackPanel CreatePasswordField(NameScope nameScope)
    {
        var field = CreateFieldPanel(VerticalAlignment.Stretch);
        field.Bind(IsVisibleProperty, new Binding("!IsEditing"));

        var label = CreateLabel("Password", true);
        label.FontWeight = FontWeight.Medium;
        field.Children.Add(label);

        var eyeToggle = CreateEyeToggle("EyeToggle", nameScope);
        var passwordBox = CreatePasswordBox(eyeToggle, "NewPassword");
        Localize(passwordBox, TextBox.WatermarkProperty, "EnterPassword");
        field.Children.Add(new Grid { Children = { passwordBox, eyeToggle } });

        return field;
    }

    /// <summary>
    /// Unlike the first password field, the box sits inside an inner panel under a ConfirmPassword
    /// caption. The eye toggle overlays that whole inner panel.
    /// </summary>
    private static StackPanel CreateConfirmPasswordField(NameScope nameScope)
    {
        var field = CreateFieldPanel(VerticalAlignment.Stretch);
        field.Bind(IsVisibleProperty, new Binding("!IsEditing"));

        var label = CreateLabel("ConfirmPassword", true);
        label.FontWeight = FontWeight.Medium;
        field.Children.Add(label);

        var confirmEyeToggle = CreateEyeToggle("ConfirmEyeToggle", nameScope);
        var inner = CreateFieldPanel(VerticalAlignment.Stretch);
        inner.Children.Add(CreateCaption("ConfirmPassword"));
        inner.Children.Add(CreatePasswordBox(confirmEyeToggle, "ConfirmPassword"));
        field.Children.Add(new Grid { Children = { inner, confirmEyeToggle } });

        return field;
    }

    /// <summary>
    /// PasswordChar masks the text with '*'. RevealPassword follows the toggle's IsChecked in both
    /// directions, so checking the toggle shows plain text. The text binds to textPath on the view
    /// model.
    /// </summary>
    private static TextBox CreatePasswordBox(ToggleButton revealToggle, string textPath)
    {
        var passwordBox = new TextBox
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            PasswordChar = '*',
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        passwordBox.Classes.Add("HasIconOnRight");
        // Setting Source makes this binding read the toggle instead of the DataContext.
        passwordBox.Bind(TextBox.RevealPasswordProperty, new Binding("IsChecked") { Source = revealToggle, Mode = BindingMode.TwoWay });
        passwordBox.Bind(TextBox.TextProperty, new Binding(textPath));
        return passwordBox;
    }

    /// <summary>
    /// Each call registers its toggle under the given name. The two callers pass EyeToggle and
    /// ConfirmEyeToggle, so both toggles fit in the one scope.
    /// </summary>
    private static ToggleButton CreateEyeToggle(string name, NameScope nameScope)
    {
        var closedEye = CreateIcon("CloseEyeIcon");
        var openEye = CreateIcon("OpenEyeIcon");

        var toggle = new ToggleButton
        {
            Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Right,
            IsChecked = false,
            Margin = new Thickness(0, 8, 8, 0),
            Padding = new Thickness(0),
            Name = name,
            VerticalAlignment = VerticalAlignment.Top,
            Content = new Viewbox
            {
                Width = 16,
                Child = new Grid { Children = { closedEye, openEye } }
            }
        };
        Localize(toggle, ToolTip.TipProperty, "TogglePasswordVisibility");
        nameScope.Register(name, toggle);

        // CloseEyeIcon shows while IsChecked is true, which is while the password is revealed.
        // OpenEyeIcon shows while it is masked. Both icons take their fill from the dynamic
        // BlackCloseToBlueBrush resource.
        SetDynamicResource(closedEye, Shape.FillProperty, "BlackCloseToBlueBrush");
        closedEye.Bind(IsVisibleProperty, new Binding("IsChecked") { Source = toggle });
        SetDynamicResource(openEye, Shape.FillProperty, "BlackCloseToBlueBrush");
        openEye.Bind(IsVisibleProperty, new Binding("!IsChecked") { Source = toggle });

        return toggle;
    }

    /// <summary>
    /// ToggleSwitch derives from ToggleButton, so binding ToggleButton.IsCheckedProperty links the
    /// switch to SelectedUser.IsActive.
    /// </summary>
    private static StackPanel CreateActiveSwitch()
    {
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 0
        };

        var toggleSwitch = new ToggleSwitch { VerticalAlignment = VerticalAlignment.Center };
        toggleSwitch.Classes.Add("ToggleSwitchWithNoHintText");
        toggleSwitch.Bind(ToggleButton.IsCheckedProperty, new Binding("SelectedUser.IsActive"));
        panel.Children.Add(toggleSwitch);

        var caption = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        SetStaticResource(caption, MarginProperty, "GapTightTop");
        Localize(caption, TextBlock.TextProperty, "ActiveUser");
        panel.Children.Add(caption);

        return panel;
    }

    /// <summary>
    /// The date binds to SelectedDate on the view model itself, not to a SelectedUser property, and
    /// it binds two-way.
    /// </summary>
    private static StackPanel CreateBirthDateField()
    {
        var field = CreateFieldPanel(VerticalAlignment.Top);
        field.Children.Add(CreateLabel("BirthDate", false));

        var datePicker = new MinimalDatePicker();
        datePicker.Bind(MinimalDatePicker.SelectedDateProperty, new Binding("SelectedDate") { Mode = BindingMode.TwoWay });
        field.Children.Add(datePicker);

        return field;
    }

    /// <summary>
    /// A toggle button acts as the dropdown header. It shows either a placeholder or a count of
    /// selected roles, plus an arrow. A popup below it lists Roles, and the popup's IsOpen is tied
    /// two-way to the toggle's IsChecked.
    /// </summary>
    private StackPanel CreateRolesField(NameScope nameScope)
    {
        var field = CreateFieldPanel(VerticalAlignment.Top);
        field.Children.Add(CreateLabel("Roles", false));

        var placeholder = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.75
        };
        Grid.SetColumn(placeholder, 0);
        placeholder.Classes.Add("Body");
        Localize(placeholder, TextBlock.TextProperty, "SelectRole");
        // The placeholder and the summary share column 0 with opposite IsThereAnySelectedRole
        // bindings, so only one of them is visible.
        placeholder.Bind(IsVisibleProperty, new Binding("!IsThereAnySelectedRole"));

        var summary = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(summary, 0);
        summary.Classes.Add("Body");
        // StringFormat fills the count into the text. For example, a SelectedRolesCount of 3
        // displays "3 role(s) selected".
        summary.Bind(TextBlock.TextProperty, new Binding("SelectedRolesCount") { StringFormat = "{0} role(s) selected" });
        summary.Bind(IsVisibleProperty, new Binding("IsThereAnySelectedRole"));

        var arrow = CreateIcon("ThinArrowDownIcon");
        arrow.Opacity = 0.8;
        SetDynamicResource(arrow, Shape.FillProperty, "BlackCloseToBlueBrush");

        var arrowBox = new Viewbox
        {
            Width = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Child = arrow
        };
        // Column 1 is Auto-sized, so the 12-wide arrow stays at the right while the text takes the
        // star column.
        Grid.SetColumn(arrowBox, 1);

        var rolesToggle = new ToggleButton
        {
            Name = "RolesToggleButton",
            Background = Brushes.Transparent,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0),
            Height = 32,
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Background = Brushes.Transparent,
                Children = { placeholder, summary, arrowBox }
            }
        };
        nameScope.Register("RolesToggleButton", rolesToggle);
        SetStaticResource(rolesToggle, TemplatedControl.CornerRadiusProperty, "CornerRadiusControl");
        SetDynamicResource(rolesToggle, TemplatedControl.BorderBrushProperty, "DefaultBorderBrush");
        SetStaticResource(rolesToggle, TemplatedControl.BorderThicknessProperty, "BorderThin");
        SetStaticResource(rolesToggle, TemplatedControl.PaddingProperty, "PaddingNotionSelect");
        rolesToggle.Classes.Add("HasLightDarkHoverWithNoScale");
        SetDynamicResource(rolesToggle, TemplatedControl.ForegroundProperty, "BlackCloseToBlueBrush");

        // The item panel and the per-role template come from CreateRolesItemsPanel and
        // CreateRoleItemTemplate. The items come from the Roles binding.
        var rolesList = new ItemsControl
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemsPanel = CreateRolesItemsPanel(),
            ItemTemplate = CreateRoleItemTemplate()
        };
        rolesList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Roles"));

        // The popup's MaxHeight of 385 limits the border. Once the list grows past that height,
        // the inner ScrollViewer scrolls vertically.
        var rolesBorder = new Border
        {
            Width = 425,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Child = new ScrollViewer
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = rolesList
            }
        };
        SetStaticResource(rolesBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");
        SetDynamicResource(rolesBorder, Border.BackgroundProperty, "AppCardBrush");
        SetStaticResource(rolesBorder, Border.BorderThicknessProperty, "BorderThin");
        SetDynamicResource(rolesBorder, Border.BorderBrushProperty, "DefaultBorderBrush");

        // Light dismiss closes the popup on a click outside it. Through the two-way binding below,
        // that also unchecks the toggle.
        var rolesPopup = new Popup
        {
            Placement = PlacementMode.BottomEdgeAlignedLeft,
            IsLightDismissEnabled = true,
            PlacementTarget = rolesToggle,
            MaxHeight = 385,
            Child = rolesBorder
        };
        rolesPopup.Bind(Popup.IsOpenProperty, new Binding("IsChecked") { Source = rolesToggle, Mode = BindingMode.TwoWay });

        // Adding the popup as a child of the same Grid keeps it in the logical tree, so the roles
        // list inherits this view's DataContext.
        field.Children.Add(new Grid { Children = { rolesToggle, rolesPopup } });

        return field;
    }

    /// <summary>
    /// The phone box sits under a caption inside an inner panel. A phone icon is overlaid on the
    /// right of the same Grid cell, and the GapDefaultRight margin insets it.
    /// </summary>
    private static StackPanel CreatePhoneField()
    {
        var field = CreateFieldPanel(VerticalAlignment.Top);
        field.Children.Add(CreateLabel("Phone", false));

        var inner = CreateFieldPanel(VerticalAlignment.Stretch);
        inner.Children.Add(CreateCaption("Phone"));

        var phoneBox = new TextBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        phoneBox.Bind(TextBox.TextProperty, new Binding("SelectedUser.PhoneNo"));
        phoneBox.Classes.Add("HasIconOnRight");
        // This attached property switches on the TextInputFilterBehavior phone-number filter for
        // this box.
        TextInputFilterBehavior.SetEnablePhoneNumberInputFilter(phoneBox, true);
        inner.Children.Add(phoneBox);

        var phoneIcon = CreateIcon("CallUnfilledIcon");
        SetDynamicResource(phoneIcon, Shape.FillProperty, "BlackCloseToBlueBrush");

        var iconBox = new Viewbox
        {
            Width = 16,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Child = phoneIcon
        };
        SetStaticResource(iconBox, MarginProperty, "GapDefaultRight");

        field.Children.Add(new Grid { Children = { inner, iconBox } });

        return field;
    }

    /// <summary>
    /// The label is always marked required. The options come from optionsPath and the selection
    /// binds to selectionPath. A null itemTemplate leaves the ComboBox's own template untouched.
    /// </summary>
    private static StackPanel CreateComboField(string textKey, string optionsPath, string selectionPath, IDataTemplate? itemTemplate)
    {
        var field = CreateFieldPanel(VerticalAlignment.Top);
        field.Children.Add(CreateLabel(textKey, true));

        var comboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(optionsPath));
        comboBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(selectionPath));
        if (itemTemplate != null)
        {
            comboBox.ItemTemplate = itemTemplate;
        }
        field.Children.Add(comboBox);

        return field;
    }

    /// <summary>
    /// The border is shown while IsShowSaveError is true and displays SaveErrorText. Its bottom
    /// alignment in editor row 0 places it just above the footer, on top of the form.
    /// </summary>
    private static Border CreateSaveErrorBorder()
    {
        var message = new TextBlock
        {
            TextWrapping = TextWrapping.WrapWithOverflow,
            HorizontalAlignment = HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center
        };
        SetDynamicResource(message, TextBlock.ForegroundProperty, "RedBrush3");
        message.Classes.Add("BodyStrong");
        message.Bind(TextBlock.TextProperty, new Binding("SaveErrorText"));
        SetStaticResource(message, MarginProperty, "GapGroupXTightY");

        var errorBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(16, 0, 16, 8),
            Child = message
        };
        Grid.SetRow(errorBorder, 0);
        errorBorder.Bind(IsVisibleProperty, new Binding("IsShowSaveError"));
        SetStaticResource(errorBorder, Border.CornerRadiusProperty, "CornerRadiusSurface");

        // The tint reuses RedBrush3's color at an opacity of 0.075. If that resource is not a
        // solid color brush, UnsetValue leaves the brush color at its default.
        var background = new SolidColorBrush { Opacity = 0.075 };
        background.Bind(
            SolidColorBrush.ColorProperty,
            errorBorder.GetResourceObservable("RedBrush3", resource => resource is ISolidColorBrush brush ? brush.Color : AvaloniaProperty.UnsetValue));
        errorBorder.Background = background;

        return errorBorder;
    }

    /// <summary>
    /// The footer sits in editor row 1 below the form. Save runs SaveCommand, and Cancel shares
    /// CloseCommand with the header's close button.
    /// </summary>
    private static EditorFooter CreateFooter()
    {
        var footer = new EditorFooter();
        Grid.SetRow(footer, 1);
        Localize(footer, EditorFooter.PrimaryTextProperty, "Save");
        footer.Bind(EditorFooter.PrimaryCommandProperty, new Binding("SaveCommand"));
        footer.Bind(EditorFooter.CancelCommandProperty, new Binding("CloseCommand"));
        return footer;
    }

    /// <summary>
    /// The geometry comes from a static resource under dataKey. Uniform stretch keeps its aspect
    /// ratio inside whichever Viewbox holds it.
    /// </summary>
    private static Path CreateIcon(string dataKey)
    {
        var icon = new Path { Stretch = Stretch.Uniform };
        SetStaticResource(icon, Path.DataProperty, dataKey);
        return icon;
    }

    /// <summary>
    /// Only the application's resources are searched, and only once, when the control is built. If
    /// there is no current application or the key is not found, the property keeps its existing
    /// value, and later resource changes are not picked up.
    /// </summary>
    private static void SetStaticResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        if (Application.Current is { } application && application.TryFindResource(key, out var value))
        {
            target.SetValue(property, value);
        }
    }

    /// <summary>
    /// Binding to the resource observable resolves the key from the target's place in the tree and
    /// updates the property whenever the resource changes.
    /// </summary>
    private static void SetDynamicResource(StyledElement target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));

    /// <summary>
    /// The extension may return a binding, which is attached so the text can follow changes, or a
    /// plain value, which is set once.
    /// </summary>
    private static void Localize(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        var value = new LanguageLocalizeExtension(key).ProvideValue(new ValueTargetProvider(target, property));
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
    /// Minimal IServiceProvider for ProvideValue. It hands out only itself as IProvideValueTarget,
    /// which carries the target object and property, and returns null for every other service type.
    /// </summary>
    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
