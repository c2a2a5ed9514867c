/*
 * Ties a supplier overview data grid, built from the shell it receives, to the shared details
 * container base class, which it passes the shell, that grid and an optional workspace.
 */
using CytaVex.Apps.Module.AccountRecord.Abstractions.Activities;
using CytaVex.Apps.Module.Suppliers.Abstractions.ViewModels.Dtos.Details;
using CytaVex.Apps.Module.Suppliers.ViewModels.DataGrids.Overview;
using CytaVex.Apps.Module.Suppliers.Views.Overview;
using CytaVex.Apps.MVVM.ViewModels;
using Platform.Application.ContactRecord.Abstractions.Activities;
using Platform.Application.ContactRecord.Abstractions.Presentations.Details;
using Platform.Application.ContactRecord.Abstractions.Presentations.Overview;
using Platform.Application.ContactRecord.Abstractions.Requests;
using Platform.Application.FilterStrategy;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;
using System.Reactive;
using System.Reactive.Linq;

namespace CytaVex.Apps.Module.Suppliers.ViewModels.Overview
{
    /// <summary>
    /// Adds no members of its own, so all behaviour is inherited and this type only fixes which
    /// grid the base receives.
    /// </summary>
    public class SupplierOverviewTabViewModel : PresentationDetailsContainerViewModelBase
    {
        /// <summary>
        /// Each instance creates its own grid from the same shell; a missing workspace reaches the
        /// base as null.
        /// </summary>
        public SupplierOverviewTabViewModel(IAppShell shell, ISupplierWorkspace? workspace = null) : base(shell, new SupplierOverviewDataGridViewModel(shell), workspace)
        {

        }
    }
}
