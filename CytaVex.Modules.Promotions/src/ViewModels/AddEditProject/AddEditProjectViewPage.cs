/*
 * Names the three pages of the add or edit project view.
 */
namespace CytaVex.Modules.Promotions.ViewModels.AddEditProject;
public enum AddEditProjectViewPage
{
    BasicFieldsPage,
    LocalAndParkingPage,
    BlocsFloorsAndApartmentsPage
}
