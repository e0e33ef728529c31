/*
 * Content control whose only behavior is pointing its default style key at its own type, so WPF
 * applies the style keyed by PopupContainer.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Containers
{
    public class PopupContainer : BaseContentControl
    {
        #region Constructors

        static PopupContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupContainer), new FrameworkPropertyMetadata(typeof(PopupContainer)));
        }

        public PopupContainer()
        {
        }

        #endregion
    }
}
