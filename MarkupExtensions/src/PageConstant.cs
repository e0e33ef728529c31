using System;
using System.Windows;
using System.Windows.Markup;

namespace MarkupExtensions
{
    /// <summary>
    /// A page size constant from the skin's resources: the value of the resource named ResourceName
    /// (for instance "wMessageBox"), or no value where the skin does not define it.
    /// </summary>
    public class PageConstant : MarkupExtension
    {
        public string ResourceName { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Application.Current?.TryFindResource(ResourceName) ?? DependencyProperty.UnsetValue;
        }
    }
}
