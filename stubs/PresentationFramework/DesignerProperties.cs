// Stand-in for System.ComponentModel.DesignerProperties of WPF's PresentationFramework (not in
// Mono): a program run by the tests is never in the WPF designer.
using System.Windows;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element)
        {
            return false;
        }
    }
}
