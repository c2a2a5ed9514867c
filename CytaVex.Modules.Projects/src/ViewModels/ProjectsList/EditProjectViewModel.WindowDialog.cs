/*
 * View model for a project-edit dialog: the constructor copies a GetProjectDto into an editable
 * EditProjectDto and resolves the project service from the ABP IoC container. Each command
 * receives the dialog's Window as its parameter. Save and draft set the IsDraft flag and then
 * share UpdateProject, which checks the text fields, raises the global busy notification, sends
 * the DTO to the service and closes the window; cancel only closes the window.
 */
using Avalonia.Controls;
using Abp.Dependency;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;
using System;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Projects;
using cytaVex.Projects.Dtos;
using System.Reactive;
using cytaVex.apps.MVVM.Services.Application;
using cytaVex.apps.MVVM.Services.Data;
using Abp.Application.Navigation;

namespace cytaVex.Modules.Projects.ViewModels.ProjectsList
{
    public class EditProjectViewModel : ViewModelBase
    {
        private readonly IProjectAppService projectAppService;
        public Window window;

        public EditProjectViewModel(GetProjectDto projectDto)
        {
            // Only Id, Address, Name and Description are copied into a new object, so the edits
            // never touch the passed GetProjectDto.
            Project = new EditProjectDto() { Id = projectDto.Id, Address = projectDto.Address, Name=projectDto.Name, Description = projectDto.Description };

            projectAppService = IocManager.Instance.Resolve<IProjectAppService>();


            // Create<Window> means the view must pass its Window as the command parameter, and
            // that Window is the one later closed.
            SaveButtonCommand = ReactiveCommand.Create<Window>(SaveProject);
            DraftButtonCommand = ReactiveCommand.Create<Window>(DraftProject);
            CancelButtonCommand = ReactiveCommand.Create<Window>(CancelButton);
        }
        [Reactive]
        public EditProjectDto Project { get; set; }


        public ReactiveCommand<Window, Unit> SaveButtonCommand { get; }
        public ReactiveCommand<Window, Unit> DraftButtonCommand { get; }
        public ReactiveCommand<Window, Unit> CancelButtonCommand { get; }

        private async void SaveProject(Window window)
        {
            // IsDraft is the only difference between save and draft; both then take the same
            // update path.
            Project.IsDraft = false;
            UpdateProject(window);
        }
        private async void DraftProject(Window window)
        {
            Project.IsDraft = true;
            UpdateProject(window);
        }
        private async Task UpdateProject(Window window)
        {
            try
            {
                // Name must hold a non-whitespace character, but Address and Description only need
                // to be non-empty, so an Address of " " passes. When any check fails, nothing is
                // sent, no message is raised and the dialog stays open.
                if (!String.IsNullOrWhiteSpace(Project.Name) && !String.IsNullOrEmpty(Project.Address) && !String.IsNullOrEmpty(Project.Description))
                {

                    foreach (var bloc in Project.Blocs)
                    {
                        foreach (var floor in bloc.Floors)
                        {
                            foreach (var appart in floor.Appartments)
                            {
                            }
                        }
                    }

                    ServiceNotifications.Instance.RaiseIsBusyWithTask(true);
                    

                    // The dialog closes once the backend call has succeeded; when it throws, the
                    // dialog stays open with the edits.


                    await projectAppService.UpdateAsync(Project);
                    window.Close();
                    // The busy state is cleared here whatever the result, or in the catch block
                    // when an exception is thrown.
                    ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
                    // The audit entry is written only after a successful update, once the window
                    // has closed.
                    ApplicationServiceProvider.UserAppService.SaveAuditLogs("Update Project", "Project.Project.Service");
                }

            }
            catch (Exception)
            {
                // The exception is swallowed here, so no error reaches the caller or the user;
                // only the busy indicator is reset.
                ServiceNotifications.Instance.RaiseIsBusyWithTask(false);
            }
        }

        private void CancelButton(Window window)
        {
            // Closing drops the edits held in Project, since nothing was sent to the service.
            window.Close();
        }
    }

}
