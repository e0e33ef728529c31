/*
 * A text block that shows a service's name in the current UI language. If ServiceInfo is not
 * bound, it is filled on initialization from the client service manager's current item. Setting
 * ServiceInfo, or any language context change, calls RefreshValue. RefreshValue picks a
 * per-culture name, falls back to a translation, or uses the raw name when there is no language
 * record. It writes the result to both ServiceName and Text.
 */
namespace Dispatcher.Controls.Primitive
{
	using System;
	using System.Windows;
	using System.Windows.Data;
	using Base;
	using Interfaces.ClientService;
	using Interfaces.Language;
	using Garvifen.BusinessObjects;
	using Garvifen.BusinessObjects.Service;
	using Garvifen.BusinessObjects.Media;
	using System.ComponentModel;

	using Utilities;

	public class ServiceNameDisplayer : TextBlockBase
	{
		/// <summary>
		/// These are static, so all instances share one language context and one manager, each
		/// resolved on first access.
		/// </summary>
		private static ILanguageContext _languageContext;
		private static IClientServiceManager _clientServiceManager;

		static ServiceNameDisplayer()
		{
			ServiceInfoProperty = DependencyProperty.Register(
				"ServiceInfo", 
				typeof (ServiceInfo), 
				typeof (ServiceNameDisplayer), 
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			ServiceNameProperty = DependencyProperty.Register(
				"ServiceName",
				typeof(string),
				typeof(ServiceNameDisplayer),
				new PropertyMetadata(null, PropertyChangedCallback)
				);

			DefaultStyleKeyProperty.OverrideMetadata(typeof (ServiceNameDisplayer),
				new FrameworkPropertyMetadata(typeof (ServiceNameDisplayer)));
		}

		protected ILanguageContext LanguageContext
		{
			get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
		}

		public IClientServiceManager ClientServiceManager
		{
			get { return _clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>()); }
		}

		public ServiceNameDisplayer()
		{
			// The handler is attached at construction. Loaded removes it before re-adding it so it
			// is never doubled, and Unloaded removes it.
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}

			Loaded += ServiceNameDisplayerLoaded;
			Unloaded += ServiceNameDisplayerUnloaded;
		}

		public ServiceInfo ServiceInfo
		{
			get { return (ServiceInfo) GetValue(ServiceInfoProperty); }
			set { SetValue(ServiceInfoProperty, value); }
		}
		public static readonly DependencyProperty ServiceInfoProperty;

		public string ServiceName
		{
			get { return (string) GetValue(ServiceNameProperty); }
			set { SetValue(ServiceNameProperty, value); }
		}
		public static readonly DependencyProperty ServiceNameProperty;

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// An explicit binding takes precedence. Only an unbound control takes the current
			// service, and that assignment triggers RefreshValue through OnPropertyUpdated.
			if (BindingOperations.GetBinding(this, ServiceInfoProperty) == null)
			{
				ServiceInfo = ClientServiceManager.CurrentItem.Service;
			}
		}

		public void RefreshValue()
		{
			if (ServiceInfo == null)
			{
				ServiceName = null;
				return;
			}

			// A language record on the button takes precedence over the one on the service.
			var serviceLanguage = ServiceInfo.ButtonInfo?.Language ?? ServiceInfo.Service?.ServiceLanguage;
			if (serviceLanguage != null)
			{
				string serviceName = null;

				// Попробовать взять название для выбранного языка.
				switch (LanguageContext.Culture.Name)
				{
					case "uk-UA":
						serviceName = serviceLanguage.UaLanguage;
						break;
					case "ru-RU":
						serviceName = serviceLanguage.RuLanguage;
						break;
					case "en-US":
						serviceName = serviceLanguage.EnLanguage;
						break;
				}
			
				// Взять имя авторизированного языка.
				if (string.IsNullOrEmpty(serviceName))
				{
					// This is also reached when the matched culture's name is empty. Translate is
					// given LanguageId formatted with "N0" together with ServiceInfo.Name.
					serviceName = LanguageContext.Translate(serviceLanguage.LanguageId.ToString("N0"), ServiceInfo.Name);
				}

				ServiceName = serviceName;

				Text = serviceName;
			}
			else
			{
				// With no language record at all, the raw ServiceInfo.Name is used.
				Text = ServiceName = ServiceInfo.Name;
			}
		}

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			// Only ServiceInfo changes refresh the name. Changes to ServiceName are ignored, so
			// RefreshValue setting ServiceName does not re-enter itself.
			if (args.Property == ServiceInfoProperty)
			{
				RefreshValue();
			}
		}

		private void OnLanguageChanged(object sender, PropertyChangedEventArgs e)
		{
			RefreshValue();
		}

		private void ServiceNameDisplayerLoaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
				LanguageContext.PropertyChanged += OnLanguageChanged;
			}
		}

		private void ServiceNameDisplayerUnloaded(object sender, RoutedEventArgs e)
		{
			if (LanguageContext != null)
			{
				LanguageContext.PropertyChanged -= OnLanguageChanged;
			}
		}
	}
}
