/*
 * Content control with header and footer slots that also exposes the ScrollViewer its template
 * provides.
 */
using System.Windows;
using Dispatcher.Controls.Base;
using System.Windows.Controls;

namespace Dispatcher.Controls.Containers
{
    public class TemplatedContainer : BaseContentControl
    {
        #region DependencyProperties

        /// <summary>
        /// Header and footer accept any object, default to null and use the shared change callback.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(object), typeof(TemplatedContainer),
            new PropertyMetadata(default(object), PropertyChangedCallback));

        public static readonly DependencyProperty FooterContentProperty = DependencyProperty.Register("FooterContent", typeof(object), typeof(TemplatedContainer),
            new PropertyMetadata(default(object), PropertyChangedCallback));

        #endregion

        #region Properties

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        public object FooterContent
        {
            get { return GetValue(FooterContentProperty); }
            set { SetValue(FooterContentProperty, value); }
        }

        /// <summary>
        /// Null until a template is applied. It stays null afterwards if the template has no
        /// element named ScrollViewer or that element is another type.
        /// </summary>
        public ScrollViewer Scroller { get; private set; }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName searches the template's namescope with this control as the templated
            // parent.
            if (Template != null)
                Scroller = Template.FindName("ScrollViewer", this) as ScrollViewer;
        }
    }
}
