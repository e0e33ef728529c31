using System.ComponentModel;
using System.Windows;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// Tells whether the code runs inside the XAML designer instead of the kiosk.
    /// </summary>
    public static class DesignerHelper
    {
        public static bool IsDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}
