/*
 * A user control whose IsVisibleNfcBanner flag tells its template whether to show an NFC banner,
 * based on device settings and the resolved NFC reader.
 */
using Interfaces.Device.Readers.Nfc;
using System.Windows;
using System.Windows.Controls;
using Utilities;
using SettingsConfig;

namespace Dispatcher.Controls.Primitive
{
	public class NfcBannerDisplayer : UserControl
	{
		private INfcReader _nfcReader;
		private readonly SettingsManager _settings = DependencyManager.Resolve<SettingsManager>();

		public static readonly DependencyProperty IsVisibleNfcBannerProperty =
			DependencyProperty.Register("IsVisibleNfcBanner", typeof(bool), typeof(NfcBannerDisplayer));

		public INfcReader NfcReader => _nfcReader ?? (_nfcReader = DependencyManager.Resolve<INfcReader>());

		public NfcBannerDisplayer()
		{
			// Computed once at construction and never refreshed. The value is true only when the
			// settings enable the NFC reader and a resolved reader reports ІsFound; a null reader
			// gives false.
			IsVisibleNfcBanner = _settings.Settings.DeviceSettings.UseNfcReader ? NfcReader?.ІsFound ?? false : false;
		}

		static NfcBannerDisplayer()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(NfcBannerDisplayer),
				new FrameworkPropertyMetadata(typeof(NfcBannerDisplayer)));
		}

		public bool IsVisibleNfcBanner
		{
			get => (bool) GetValue(IsVisibleNfcBannerProperty);
			set => SetValue(IsVisibleNfcBannerProperty, value);
		}
	}
}
