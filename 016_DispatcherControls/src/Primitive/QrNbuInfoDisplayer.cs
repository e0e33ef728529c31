/*
 * A member-less BaseControl whose only code makes its default style, keyed by this type, apply.
 */
namespace Dispatcher.Controls.Primitive
{
	using System.Windows;

	using Base;

	using Interfaces.ClientService;

	using Utilities;

	public class QrNbuInfoDisplayer : BaseControl
	{
		static QrNbuInfoDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(QrNbuInfoDisplayer), 
				new FrameworkPropertyMetadata(typeof(QrNbuInfoDisplayer)));
		}

	}
}
