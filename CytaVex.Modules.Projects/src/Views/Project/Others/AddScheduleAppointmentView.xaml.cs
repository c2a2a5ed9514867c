/*
 * Border-derived view whose constructor builds its content from the paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;

namespace cytaVex.Modules.Projects.Views.Project.Others;

public partial class AddScheduleAppointmentView : Border
{
    public AddScheduleAppointmentView()
    {
        // Controls declared in the XAML exist only after this call.
        InitializeComponent();
    }
}
