/*
 * View model for a window that edits one project: it holds the ProjectDto the view binds to and
 * offers three commands that each end by closing the active window. Save and Draft both send the
 * project to UpdateAsync and differ only in the IsDraft flag set just before. Cancel writes
 * nothing and calls DeleteDraftAsync only when the project is a draft. A source list of lookup
 * entries feeds ProjectStatusObservableCollection through a binding that delivers changes on the
 * UI thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AutoMapper;
using cytaVex.Core;
using ReactiveUI;
using System.Reactive.Threading.Tasks;
using Abp;
using Abp.Dependency;
using cytaVex.Modules.Base.Services.GenericLookup.Interface;
using cytaVex.Modules.Parties.Dto;
using cytaVex.apps.MVVM;
using DynamicData;
using cytaVex.Modules.Base.Dto.GenericLookup;
using cytaVex.Modules.Projects.Dto;
using cytaVex.Modules.Projects.Services.Interface;

namespace cytaVex.Modules.Projects.ViewModels.ProjectsList
{
    public class EditProjectViewModel:ViewModelBase
    {
        private ProjectDto _project = new ProjectDto();
        /// <summary>
        /// Items added here reach ProjectStatusObservableCollection only through the binding set up
        /// in the constructor.
        /// </summary>
        private readonly SourceList<GenericLookupDto> _projectStatusSourceList = new();
        private readonly IProjectAppService _projectAppService;


        public ProjectDto Project
        {
            get => _project;
            set => this.RaiseAndSetIfChanged(ref _project, value);
        }
        
        public ReactiveCommand<Unit,Unit> SaveButtonCommand { get; }
        public ReactiveCommand<Unit,Unit> CancelButtonCommand { get; }
        public ReactiveCommand<Unit,Unit> DraftButtonCommand { get; }
        public IObservableCollection<GenericLookupDto> ProjectStatusObservableCollection { get; } = new ObservableCollectionExtended<GenericLookupDto>();

        public EditProjectViewModel(ProjectDto project)
        {
            // The service comes from the global container, so that container must be initialized
            // before this view model is built.
            _projectAppService = IocManager.Instance.Resolve<IProjectAppService>();
            // ObserveOn moves list changes onto the main thread before Bind applies them, because
            // the view reads the bound collection.
            _projectStatusSourceList
                .Connect()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Bind(ProjectStatusObservableCollection)
                .Subscribe();
                
            
            Project = project;
            
            // ReactiveUI disables a task command while it runs, so a second click cannot start
            // another update before the first one finishes.
            SaveButtonCommand = ReactiveCommand.CreateFromTask(SaveAsync);
            CancelButtonCommand = ReactiveCommand.CreateFromTask(CancelAsync);
            DraftButtonCommand = ReactiveCommand.CreateFromTask(DraftAsync);
            
            
        }
        private async Task<Unit> CancelAsync()
        {
            // A stored project that is not a draft is left untouched on cancel.
            if (Project.IsDraft)
            {
                await _projectAppService.DeleteDraftAsync(Project.Id);
            }
            WindowHelper.CloseActiveWindow();
            return Unit.Default;
        }

        private async Task<Unit> DraftAsync()
        {
            // If UpdateAsync throws, the window stays open and the error goes to the command's
            // ThrownExceptions.
            Project.IsDraft = true; 
            await _projectAppService.UpdateAsync(Project);
            WindowHelper.CloseActiveWindow();
            return Unit.Default;
        }

        private async Task<Unit> SaveAsync()
        {
            // Clearing the flag means a later Cancel on this project will not delete it.
            Project.IsDraft = false; 
            await _projectAppService.UpdateAsync(Project);
            WindowHelper.CloseActiveWindow();
            return Unit.Default;
        }

    }
}
