/*
 * Drives the employee add/edit form. The constructor copies an optional existing employee into the
 * fields and wires the commands. OnLoadAsync fetches the users and restores the linked one.
 * SaveAsync builds a SaveEmployeeDto from the form. A picked photo is uploaded at once, and only
 * its file id is kept until save sends it. Failures surface through Message rather than being
 * thrown.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Files;
using CytaVex.Hr;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Modules.Hr.ViewModels;

/// <summary>
/// Existing is null for a new employee; IsEdit and the saved Id follow from it.
/// </summary>
public sealed record EmployeeEditorContext(EmployeeDto? Existing);

public sealed record ContractKindOption(EmployeeContractKind Value, string Label);

/// <summary>Form model bound to the HR employee editor.</summary>
public class AddEditEmployeeViewModel : LazyLoadedViewModelBase
{
	readonly IEmployeeService _employees;
	readonly IUserAppService _users;
	readonly IFilesService _files;
	readonly EmployeeDto? _existing;

	/// <summary>
	/// Photo file id to save: copied from the existing employee, replaced by a successful upload,
	/// sent as PhotoFileId.
	/// </summary>
	Guid? _photoFileId;

	/// <summary>
	/// A new employee when the context carries none, else the edit of the given one, its fields
	/// copied into the form.
	/// </summary>
	public AddEditEmployeeViewModel(IEmployeeService employees, IUserAppService users, IFilesService files, EmployeeEditorContext context)
	{
		_employees = employees;
		_users = users;
		_files = files;
		_existing = context.Existing;

		// Labels come from localizer keys built from the enum name, so FixedTerm looks up
		// "EmployeeContractFixedTerm"; Permanent comes first and is the default.
		ContractKinds = new[] { EmployeeContractKind.Permanent, EmployeeContractKind.FixedTerm, EmployeeContractKind.Trial }
			.Select(kind => new ContractKindOption(kind, LanguageLocalizer.Instance[$"EmployeeContract{kind}"]))
			.ToList();
		SelectedContract = ContractKinds[0];

		if (_existing is { } existing)
		{
			FirstName = existing.FirstName;
			LastName = existing.LastName;
			Position = existing.Position ?? string.Empty;
			HiredAt = existing.HiredAt;
			// A stored kind outside the three options falls back to the first option instead of
			// leaving no selection.
			SelectedContract = ContractKinds.FirstOrDefault(option => option.Value == existing.ContractKind) ?? ContractKinds[0];
			ContractEndAt = existing.ContractEndAt;
			Phone = existing.Phone ?? string.Empty;
			Email = existing.Email ?? string.Empty;
			Address = existing.Address ?? string.Empty;
			Rib = existing.Rib ?? string.Empty;
			AnnualLeaveDays = existing.AnnualLeaveDays;
			_photoFileId = existing.PhotoFileId;
			HasPhoto = existing.PhotoFileId.HasValue;
		}

		CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<AddEditEmployeeViewModel>());
		SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
		AttachPhotoCommand = ReactiveCommand.CreateFromTask(AttachPhotoAsync);
		// IsCdd is computed, not reactive, so each SelectedContract change must raise its
		// notification by hand for bindings on it to refresh.
		this.WhenAnyValue(x => x.SelectedContract).Subscribe(OnContractChanged);

		BeginLoading();
	}

	public bool IsEdit => _existing != null;

	[Reactive] public string FirstName { get; set; } = string.Empty;
	[Reactive] public string LastName { get; set; } = string.Empty;
	[Reactive] public string Position { get; set; } = string.Empty;
	[Reactive] public DateTime? HiredAt { get; set; }
	public List<ContractKindOption> ContractKinds { get; }
	[Reactive] public ContractKindOption? SelectedContract { get; set; }
	public bool IsCdd =>
		SelectedContract?.Value == EmployeeContractKind.FixedTerm;
	[Reactive] public DateTime? ContractEndAt { get; set; }
	[Reactive] public string Phone { get; set; } = string.Empty;
	[Reactive] public string Email { get; set; } = string.Empty;
	[Reactive] public string Address { get; set; } = string.Empty;
	[Reactive] public string Rib { get; set; } = string.Empty;
	[Reactive] public decimal? AnnualLeaveDays { get; set; }
	[Reactive] public List<UserDto> Users { get; set; } = new();
	[Reactive] public UserDto? SelectedUser { get; set; }
	[Reactive] public bool HasPhoto { get; set; }

	[Reactive] public string? Message { get; set; }
	public bool HasMessage => !string.IsNullOrEmpty(Message);

	public ReactiveCommand<Unit, Unit> CloseCommand { get; }
	public ReactiveCommand<Unit, Unit> SaveCommand { get; }
	public ReactiveCommand<Unit, Unit> AttachPhotoCommand { get; }

	protected override async Task OnLoadAsync()
	{
		Users = await _users.GetAllUsers();

		// The linked user can only be matched once Users is loaded; if no listed user has that id,
		// SelectedUser stays null.
		if (_existing?.UserId is { } linked)
			SelectedUser = Users.FirstOrDefault(user => user.Id == linked);

		Loaded(true);
	}

	async Task SaveAsync()
	{
		try
		{
			// A new employee goes out with Guid.Empty as Id and no RowVersion. An empty HiredAt
			// becomes today; an empty AnnualLeaveDays becomes 30, and the cast truncates, so 22.5
			// is sent as 22. ContractEndAt is dropped unless the contract is fixed-term.
			var dto = new SaveEmployeeDto
				{
					Id = _existing?.Id ?? Guid.Empty,
					RowVersion = _existing?.RowVersion,
					FirstName = FirstName,
					LastName = LastName,
					Position = Position,
					HiredAt = HiredAt ?? DateTime.Today,
					ContractKind = SelectedContract?.Value ?? default,
					ContractEndAt = IsCdd ? ContractEndAt : null,
					Phone = Phone,
					Email = Email,
					Address = Address,
					Rib = Rib,
					AnnualLeaveDays = (int)AnnualLeaveDays.GetValueOrDefault(30),
					PhotoFileId = _photoFileId,
					UserId = SelectedUser?.Id
				};

			await _employees.SaveAsync(dto);

			// The editor closes only when the save call returns without throwing.
			SlidingContentService.Instance.CloseSlidingContent<AddEditEmployeeViewModel>();
		}
		catch (Exception exception)
		{
			// The exception text serves as a localizer key; HasMessage derives from Message, so
			// its change is raised explicitly.
			Message = LanguageLocalizer.Instance[exception.Message];
			this.RaisePropertyChanged(nameof(HasMessage));
		}
	}

	async Task AttachPhotoAsync()
	{
		// Under a non-desktop lifetime, with no top level, or on a cancelled dialog, the command
		// ends without any message.
		if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
			return;

		var topLevel = TopLevel.GetTopLevel(lifetime.MainWindow!);

		if (topLevel is null)
			return;

		var images = new FilePickerFileType("Images (*.jpg, *.png)")
			{
				Patterns = new[] { "*.jpg", "*.jpeg", "*.png" }
			};

		var picked = (await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
				{
					AllowMultiple = false,
					FileTypeFilter = new[] { images }
				})).FirstOrDefault();

		if (picked is null)
			return;

		try
		{
			var localPath = picked.Path.LocalPath;
			await using var stream = new FileStream(localPath, FileMode.Open, FileAccess.Read);
			await using var memory = new MemoryStream();
			await stream.CopyToAsync(memory);

			// The name is unescaped first, so "my%20photo.jpg" becomes "my photo.jpg"; a null
			// result keeps the previous photo.
			var file = await _files.UploadFile(Uri.UnescapeDataString(picked.Name), memory.ToArray());

			if (file != null)
			{
				_photoFileId = file.Id;
				HasPhoto = true;
			}
		}
		catch (Exception exception)
		{
			Message = LanguageLocalizer.Instance[exception.Message];
			this.RaisePropertyChanged(nameof(HasMessage));
		}
	}

	void OnContractChanged(ContractKindOption option) => this.RaisePropertyChanged(nameof(IsCdd));
}
