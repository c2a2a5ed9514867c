/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;
namespace CytaVex.Modules.Promotions.Views.Project.Sections;
public partial class SchedulePaymentsSection : UserControl
{
    public SchedulePaymentsSection()
    {
        InitializeComponent();
    }
}
