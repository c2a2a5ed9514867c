/*
 * Backs a window that shows one user's details for editing, with its view model, field checks and
 * a draggable top bar. One constructor fills the name, surname, email and user-name boxes from a
 * UserDto, and the other starts an empty view model. When a text box loses focus, its text is
 * checked and an error is set on it or cleared from it with DataValidationErrors. The top bar's
 * press, move and release handlers share two fields: press records the start point, move shifts
 * the window while the flag is set, and release clears it.
 */
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using cytaVex.Modules.Settings.ViewModels.Tabs.AddEditWindows.AddUsersViewModels;
using ReactiveUI;
using Splat;
using TextBox = Avalonia.Controls.TextBox;
using cytaVex.Users.Dto;
using Path = Avalonia.Controls.Shapes.Path;


namespace cytaVex.Modules.Settings.Views.Tabs.Users;

public partial class ViewUser : ReactiveWindow<EditUsersViewModel>, IScreen
{
	private readonly TextBox addressTextBox;
	private readonly Button closeButton;
	private readonly CheckBox MyCheckBox;
	private readonly TextBox phoneTextBox;
	/// <summary>
	/// Set by a top-bar press and cleared on release. While it is false, pointer moves leave the
	/// window where it is.
	/// </summary>
	private bool _mouseDownForWindowMoving;
	/// <summary>
	/// The pointer position, relative to this window, taken when the press began.
	/// </summary>
	private PointerPoint _originalPoint;
	private SolidColorBrush borderColor = new SolidColorBrush(Colors.Red, 1);
	private TextBox confirmPasswordTextBox;
	private TextBox passwordTextBox;

	/// <summary>
	/// Creates a view model with no user and wires only the close button, so every text box keeps
	/// the value it has in markup.
	/// </summary>
	public ViewUser()
	{
		InitializeComponent();
		this.WhenActivated(disposables => { });
		DataContext = new EditUsersViewModel(null,null);

		CloseButton.Click += CloseWindow;
		
	}

	/// <summary>
	/// Only the name, surname, email and user name are copied from the DTO. The address, phone and
	/// checkbox controls are looked up but keep their markup values.
	/// </summary>
	public ViewUser(UserDto userDto)
	{
		InitializeComponent();
		this.WhenActivated(disposables => { });
		DataContext = new EditUsersViewModel(userDto,null);
		// Bind user data to the TextBoxes
		firstNameTextBox = this.FindControl<TextBox>("firstNameTextBox");
		firstNameTextBox.Text = userDto.Name;

		lastNameTextBox = this.FindControl<TextBox>("lastNameTextBox");
		lastNameTextBox.Text = userDto.Surname;

		emailTextBox = this.FindControl<TextBox>("emailTextBox");
		emailTextBox.Text = userDto.EmailAddress;

		addressTextBox = this.FindControl<TextBox>("addressTextBox");

		phoneTextBox = this.FindControl<TextBox>("phoneTextBox");

		MyCheckBox = this.FindControl<CheckBox>("MyCheckBox");

		userNameTextBox = this.FindControl<TextBox>("userNameTextBox");
		userNameTextBox.Text = userDto.UserName;

		closeButton = this.FindControl<Button>("CloseButton");
		closeButton.Click += CloseWindow;
	}

	/// <summary>
	/// IScreen requires a router, and one is created for each window instance.
	/// </summary>
	public RoutingState Router { get; } = new();

	/// <summary>
	/// Each move shifts the window by the pointer's offset from the press point. For example, a
	/// press at (10,5) and a move to (30,12) move the window by (20,7). Once the window has moved,
	/// the pointer is back at about the same window-relative spot, so each later offset covers only
	/// the new movement. The casts drop any fractional part.
	/// </summary>
	private void TopbarBack_PointerMoved(object sender, PointerEventArgs e)
	{
		if (!_mouseDownForWindowMoving)
			return;
		var currentPoint = e.GetCurrentPoint(this);
		Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
			Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
	}

	private void TopbarBack_PointerReleased(object sender, PointerReleasedEventArgs e)
	{
		_mouseDownForWindowMoving = false;
	}

	private void TopbarBack_PointerPressed(object sender, PointerPressedEventArgs e)
	{
		// No dragging while maximized or full screen, so those states keep their fixed position.
		if (WindowState == WindowState.Maximized || WindowState == WindowState.FullScreen) return;
		_mouseDownForWindowMoving = true;
		_originalPoint = e.GetCurrentPoint(this);
	}

	/// <summary>
	/// Closes the window at the root of this control's visual tree.
	/// </summary>
	private void CloseWindow(object sender, RoutedEventArgs e)
	{
		((Window)VisualRoot!).Close();
	}

	/// <summary>
	/// Picks the check by the sender's Name. Empty text in any of the six fields sets an error.
	/// Email and phone must also pass a format check. A name that matches no case leaves the error
	/// state as it is.
	/// </summary>
	private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
	{
		var textBox = sender as TextBox;

		var text = textBox.Text;
		var tag = (sender as TextBox)?.Tag;
		switch ((sender as TextBox)?.Name)
		{
			case "firstNameTextBox":
				if (string.IsNullOrEmpty(firstNameTextBox.Text))
				{
					var textBinding = firstNameTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(firstNameTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(firstNameTextBox);
				}

				break;
			case "lastNameTextBox":
				if (string.IsNullOrEmpty(lastNameTextBox.Text))
				{
					var textBinding = lastNameTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(lastNameTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(lastNameTextBox);
				}

				break;
			case "emailTextBox":

				// Empty and malformed addresses set the same message, and only a well-formed
				// address clears it.
				if (string.IsNullOrEmpty(emailTextBox.Text))
				{
					var textBinding = emailTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(emailTextBox, new Exception("Error Message"));
				}
				else if (!string.IsNullOrEmpty(emailTextBox.Text) && !IsValidEmail(emailTextBox.Text))
				{
					var textBinding = emailTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(emailTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(emailTextBox);
				}

				break;
			case "phoneTextBox":
				// For example, "0123456789" clears the error, while "012-345-6789" or "12345" sets
				// it.
				if (string.IsNullOrEmpty(phoneTextBox.Text))
				{
					var textBinding = phoneTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(phoneTextBox, new Exception("Error Message"));
				}
				else if (!string.IsNullOrEmpty(phoneTextBox.Text) && !IsValidPhoneNumber(phoneTextBox.Text))
				{
					var textBinding = phoneTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(phoneTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(phoneTextBox);
				}

				break;
			case "addressTextBox":
				if (string.IsNullOrEmpty(addressTextBox.Text))
				{
					var textBinding = addressTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(addressTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(addressTextBox);
				}

				break;
			case "userNameTextBox":
				if (string.IsNullOrEmpty(userNameTextBox.Text))
				{
					var textBinding = userNameTextBox.GetBindingObservable(TextBox.TextProperty);
					DataValidationErrors.SetError(userNameTextBox, new Exception("Error Message"));
				}
				else
				{
					DataValidationErrors.ClearErrors(userNameTextBox);
				}

				break;
		}
	}

	private void CheckBox_Checked(object? sender, RoutedEventArgs e)
	{
		var checkBox = MyCheckBox.IsChecked;
	}

	private void CheckBox_Unchecked(object? sender, RoutedEventArgs e)
	{
		var checkBox = MyCheckBox.IsChecked;
	}

	private bool IsValidEmail(string email)
	{
		try
		{
			var addr = new MailAddress(email);
			return addr.Address == email;
		}
		catch
		{
			return false;
		}
	}

	private bool IsValidPhoneNumber(string phoneNumber)
	{
		// Matches exactly ten digits from start to end, so spaces, dashes and a leading "+" all
		// fail.
		var phonePattern = @"^\d{10}$";
		var regExTest = Regex.Match(phoneNumber, phonePattern);

		return regExTest.Success;
	}
}
