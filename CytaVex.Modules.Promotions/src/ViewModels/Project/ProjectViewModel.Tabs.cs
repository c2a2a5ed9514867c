/*
 * Names the ten tabs of the project view, from Overview to Treasury.
 */
namespace CytaVex.Modules.Promotions.ViewModels.Project;

internal enum ProjectTab { Overview, Apartments, Locals, Parkings, Works, Suppliers, Clients, Documents, Purchases, Treasury }
