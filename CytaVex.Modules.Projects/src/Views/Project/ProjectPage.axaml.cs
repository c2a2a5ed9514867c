/*
 * Wires a project page to its view model. Each activation gives the image and plan galleries the
 * project's Id, hands the view model references to both galleries, starts image loading and
 * registers the dialog handlers. Each handler registration is passed to the activation's disposal
 * callback, so it is released when the view deactivates. A data-context change gives each tab its
 * own child view model.
 */
using System;
using System.Reactive.Disposables;
using Avalonia.ReactiveUI;
using ReactiveUI;
using cytaVex.Modules.Projects.ViewModels.Project;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Abp.Dependency;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using cytaVex.apps.MVVM.Controls;

namespace cytaVex.Modules.Projects.Views.Project
{
    public partial class ProjectPage : ReactiveUserControl<ProjectViewModel>
    {
        /// <summary>
        /// Typed copy of the DataContext; it is null when the context is not a ProjectViewModel.
        /// </summary>
        private ProjectViewModel? _projectViewModel;
        
        public ProjectPage()
        {
            InitializeComponent(); // Initializes the compiled view
            
            this.WhenActivated(disposables => { });

            // (ViewModel can be null when previewer is active)
            this.WhenActivated(disposables =>
            {
                if (ViewModel is not null)
                {
                    // Both galleries get the same project Id, and the view model keeps references
                    // to them, before LoadImages receives the two controls.
                    ImageGalleryControl.ProjectId = ViewModel.Project.Id;
                    PlanGalleryControl2.ProjectId = ViewModel.Project.Id;
                    
                    // Update the ViewModel instance.
                    ViewModel.ProjectGallery = ImageGalleryControl;
                    ViewModel.PlanGallery = PlanGalleryControl2;
                    
                    ViewModel.LoadImages(ImageGalleryControl, PlanGalleryControl2);
                }
            });
            
            // Unlike the guarded block above, these registrations assume ViewModel is set. Each
            // registration is passed to d so its handler is removed on deactivation.
            this.WhenActivated(d => d(ViewModel!.ShowSendMessageDialog.RegisterHandler(ViewModel.DoShowSendMessageDialogAsync)));
            
            this.WhenActivated(d => d(ViewModel!.ShowDialog.RegisterHandler(ViewModel.DoShowCreateDialogAsync)));
            this.WhenActivated(d => d(ViewModel!.ShowDialogEdit.RegisterHandler(ViewModel.DoShowEditDialogAsync)));
            this.WhenActivated(d => d(ViewModel!.ShowDialogDelete.RegisterHandler(ViewModel.DoShowDeleteDialogAsync)));
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // A context of any other type yields null. The null-conditional reads below then clear
            // every tab's DataContext rather than throw.
            _projectViewModel = DataContext as ProjectViewModel;

            OverviewTab.DataContext = _projectViewModel?.OverviewTabViewModel;
            ApartmentsTab.DataContext = _projectViewModel?.ProjectApartmentTabViewModel;
            ProjectLocauxTab.DataContext = _projectViewModel?.ProjectLocauxTabViewModel;
            ProjectParkingsTab.DataContext = _projectViewModel?.ProjectParkingTabViewModel;
            ClientTab.DataContext = _projectViewModel?.ProjectClientTabViewModel;
            SupplierTab.DataContext = _projectViewModel?.ProjectSupplierTabViewModel;
            DocumentTab.DataContext = _projectViewModel?.ProjectDocumentTabViewModel;
        }
    }
}
