// Stand-in for Microsoft.Windows.Controls.CalendarMode of the WPF Toolkit: what the calendar shows at a time.
namespace Microsoft.Windows.Controls
{
    public enum CalendarMode
    {
        Month,
        Year,
        Decade
    }
}
