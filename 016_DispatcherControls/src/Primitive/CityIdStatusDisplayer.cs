/*
 * Exposes a single CityIdStatus dependency property, defaulting to the enum's zero value, for a
 * theme template keyed by this type to display.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Dispatcher.Controls.Base;
using Garvifen.BusinessObjects.CityId;

namespace Dispatcher.Controls.Primitive
{
	public class CityIdStatusDisplayer : BaseControl
	{
		#region Dependance Propertys



		#region CityIdStatus

		public static readonly DependencyProperty CityIdStatusProperty = DependencyProperty.Register("CityIdStatus", typeof(CityIdStatus), typeof(CityIdStatusDisplayer), new PropertyMetadata((CityIdStatus)0));
		public CityIdStatus CityIdStatus
		{
			get { return (CityIdStatus)GetValue(CityIdStatusProperty); }
			set { SetValue(CityIdStatusProperty, value); }
		}

		#endregion

		#endregion

		#region Static methodes

		static CityIdStatusDisplayer()
		{
			// Makes WPF look up the default template in the theme style keyed by
			// CityIdStatusDisplayer.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CityIdStatusDisplayer), new FrameworkPropertyMetadata(typeof(CityIdStatusDisplayer)));
		}

		#endregion

	}
}
