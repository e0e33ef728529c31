/*
 * A templated control carrying a service type icon value and an image source for its default style
 * to present.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;
	using System.Windows.Media;

	using Base;

	using Garvifen.BusinessObjects.CommunalProperties;

	using Interfaces.ClientService;

	using Utilities;

	public class ServiceTypeIconDisplayer : BaseControl
	{
		static ServiceTypeIconDisplayer()
		{
			// The default is ServiceTypeIcon.None rather than null, so an unset icon still has an
			// enum value. Both properties pass their changes to the base class's
			// PropertyChangedCallback, and this class adds no handling of its own.
			ServiceTypeIconProperty = DependencyProperty.Register(
				"ServiceTypeIcon",
				typeof(ServiceTypeIcon),
				typeof(ServiceTypeIconDisplayer),
				new PropertyMetadata(ServiceTypeIcon.None, PropertyChangedCallback)
				);

			ImageSourceProperty = DependencyProperty.Register(
				"ImageSource",
				typeof(ImageSource),
				typeof (ServiceTypeIconDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof (ServiceTypeIconDisplayer), new FrameworkPropertyMetadata(typeof (ServiceTypeIconDisplayer)));
		}

		public ServiceTypeIcon ServiceTypeIcon
		{
			get { return (ServiceTypeIcon) GetValue(ServiceTypeIconProperty); }
			set { SetValue(ServiceTypeIconProperty, value); }
		}

		public ImageSource ImageSource
		{
			get { return (ImageSource) GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		public static readonly DependencyProperty ServiceTypeIconProperty;

		public static readonly DependencyProperty ImageSourceProperty;
	}
}
