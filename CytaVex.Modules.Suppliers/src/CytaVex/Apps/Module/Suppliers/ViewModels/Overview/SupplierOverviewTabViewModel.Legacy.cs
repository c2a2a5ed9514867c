/*
 * Backs a routable supplier overview tab. It meets IRoutableViewModel with the screen passed in
 * and a short random URL segment, creates two dialog interactions, one for AddSupplierViewModel
 * and one for DeleteWindowViewModel, and fills SupplierOverviewList with four identical fixed
 * rows. SupplierLocal starts empty and Supplier stays null.
 */
using Avalonia.Controls;
using cytaVex.apps.Module.Suppliers.Models;
using cytaVex.apps.MVVM.Controls.ViewModels;
using cytaVex.apps.MVVM.Services.Dialog;
using cytaVex.apps.MVVM.ViewModels;
using cytaVex.Projects;
using cytaVex.Suppliers.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.ObjectModel;

namespace cytaVex.apps.Module.Suppliers.ViewModels.Overview
{
    public class SupplierOverviewTabViewModel:ViewModelBase, IRoutableViewModel
    {
        [Reactive]
        public SupplierLocal SupplierLocal { get; set; }
        [Reactive]
        public GetSupplierDto Supplier { get; set; }
        /// <summary>
        /// The first five characters of a new GUID, such as "3f2a9", so each instance gets its own
        /// segment.
        /// </summary>
        public string? UrlPathSegment { get; } = Guid.NewGuid().ToString().Substring(0, 5);
        /// <summary>
        /// No handler is registered here; a view must register one before Handle is called, or
        /// ReactiveUI throws UnhandledInteractionException.
        /// </summary>
        public Interaction<AddSupplierViewModel, AddSupplierViewModel?> ShowDialog { get; }
        public Interaction<DeleteWindowViewModel, DeleteWindowViewModel?> ShowDialogDelete { get; }
        [Reactive]
        public ObservableCollection<OverviewTabLocal> SupplierOverviewList { get; set; }
        public IScreen HostScreen { get; }
        public SupplierOverviewTabViewModel(IProjectAppService projectAppService, IScreen screen = null)
        {
            // screen defaults to null, so HostScreen is null when no screen is given.
            HostScreen = screen;
            ShowDialog = new Interaction<AddSupplierViewModel, AddSupplierViewModel?>();
            ShowDialogDelete = new Interaction<DeleteWindowViewModel, DeleteWindowViewModel?>();

            SupplierOverviewList  = new ObservableCollection<OverviewTabLocal>();
            // The four rows carry identical values, all plain strings shown as written.
            SupplierOverviewList.Add(new OverviewTabLocal
            {
                Project = "Project2",
                Block = "abc",
                Floor = "+2321232",
                TotalPayment = "Name",
                PaymentDate = "abc@123",
                Description = "Description"
            });
            SupplierOverviewList.Add(new OverviewTabLocal
            {
                Project = "Project2",
                Block = "abc",
                Floor = "+2321232",
                TotalPayment = "Name",
                PaymentDate = "abc@123",
                Description = "Description"
            });
            SupplierOverviewList.Add(new OverviewTabLocal
            {
                Project = "Project2",
                Block = "abc",
                Floor = "+2321232",
                TotalPayment = "Name",
                PaymentDate = "abc@123",
                Description = "Description"
            });
            SupplierOverviewList.Add(new OverviewTabLocal
            {
                Project = "Project2",
                Block = "abc",
                Floor = "+2321232",
                TotalPayment = "Name",
                PaymentDate = "abc@123",
                Description = "Description"
            });
            SupplierLocal= new SupplierLocal();
        }


    }
}
