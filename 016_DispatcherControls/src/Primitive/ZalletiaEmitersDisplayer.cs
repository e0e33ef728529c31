/*
 * Shows up to nine images from the image repository as a list of ZalletiaEmiter items. Update runs
 * automatically on the first Loaded only, because the handler removes itself; later refreshes need
 * an explicit call. Any exception from the repository or the projection is logged and swallowed,
 * so Emitters keeps its previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

using Dispatcher.Controls.Base;

using Interfaces.Repository;

using log4net;

using Utilities;

namespace Dispatcher.Controls.Primitive
{
	public class ZalletiaEmitersDisplayer : BaseControl
	{
		static ZalletiaEmitersDisplayer()
		{
			EmittersProperty = DependencyProperty.Register(
				"Emitters",
				typeof(List<ZalletiaEmiter>),
				typeof(ZalletiaEmitersDisplayer), new PropertyMetadata(null, PropertyChangedCallback)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof(ZalletiaEmitersDisplayer), 
				new FrameworkPropertyMetadata(typeof(ZalletiaEmitersDisplayer)));
		}

		public List<ZalletiaEmiter> Emitters
		{
			get { return (List<ZalletiaEmiter>)GetValue(EmittersProperty); }
			set { SetValue(EmittersProperty, value); }
		}

		public static readonly DependencyProperty EmittersProperty;

		protected static readonly ILog Logger = LogManager.GetLogger("ZalletiaEmitersDisplayer");

		protected IZalletiaImageRepository ZalletiaImageRepository
		{
			get { return _zalletiaImageRepository ?? (_zalletiaImageRepository = DependencyManager.Resolve<IZalletiaImageRepository>()); }
		}
		private IZalletiaImageRepository _zalletiaImageRepository;

		public ZalletiaEmitersDisplayer()
		{
			Loaded += ZalletiaEmitersDisplayer_Loaded;
		}

		private void ZalletiaEmitersDisplayer_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing first means reloading the control, for example after it is moved in
			// the tree, does not reload the images.
			Loaded -= ZalletiaEmitersDisplayer_Loaded;
			Update();
		}

		public void Update()
		{
			try
			{
				// Take(9) caps the list. With 12 bitmaps only the first 9 become items.
				var images = ZalletiaImageRepository.GetBitmaps().Take(9);
				if (!images.Any())
				{
					// With no images the control collapses, but Emitters is still set to an empty
					// list. Nothing here makes the control visible again.
					Visibility = Visibility.Collapsed;
				}
				Emitters = images
					.Select(x => new ZalletiaEmiter
					{
						Image = x
					}).ToList();
			}
			catch (Exception ex)
			{
				// The error is logged under the "ZalletiaEmitersDisplayer" logger name and not
				// rethrown.
				Logger.Error(ex);
			}
		}
	}

	public class ZalletiaEmiter
	{
		public BitmapImage Image { get; set; }
	}
}
