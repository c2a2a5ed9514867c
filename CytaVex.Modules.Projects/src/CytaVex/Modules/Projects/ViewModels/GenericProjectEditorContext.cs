using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using CytaVex.GenericProjects;
namespace CytaVex.Modules.Projects.ViewModels
{
    /// <summary>
    /// Open context for the generic project editor: <see cref="Edit"/> set means edit mode.
    /// </summary>
    public sealed record GenericProjectEditorContext(GenericProjectDto? Edit = null);
}
