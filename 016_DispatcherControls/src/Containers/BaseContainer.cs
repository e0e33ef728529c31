/*
 * Content control whose only behavior is pointing its default style key at its own type, so WPF
 * applies the style keyed by BaseContainer.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
    public class BaseContainer : BaseContentControl
    {
        #region Constructors

        static BaseContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseContainer), new FrameworkPropertyMetadata(typeof(BaseContainer)));
        }

        public BaseContainer()
        {
        }

        #endregion
    }
}
