/*
 * Shows one communal Counter and turns changes of its PaySum into the bubbling
 * CounterPaySumChanged routed event, so an ancestor can handle every card's changes with one
 * handler. When Counter is assigned, the card moves its PropertyChanged subscription from the old
 * counter to the new one and derives IsSlimView and IsCounterIconVisible from the new counter. The
 * subscription is dropped on Unloaded and restored on Loaded.
 */
using System.Windows;
using Dispatcher.Controls.Base;

namespace Dispatcher.Controls.Primitive
{
	public class CounterCard : BaseControl
	{
		#region Создание. Жизнь. Смерть.

		static CounterCard()
		{
			IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(CounterCard),	new PropertyMetadata(false, PropertyChangedCallback));

			CounterProperty = DependencyProperty.Register("Counter", typeof(Garvifen.BusinessObjects.CommunalProperties.Counter),
				typeof(CounterCard), new PropertyMetadata(null, PropertyChangedCallback));

			IsSlimViewProperty = DependencyProperty.Register("IsSlimView", typeof(bool), typeof(CounterCard), new PropertyMetadata(false, PropertyChangedCallback));

			// Registered under the name CounterPaySumChangedEvent with bubble routing, so the
			// event travels from the card up through its parent elements.
			CounterPaySumChangedEvent = EventManager.RegisterRoutedEvent("CounterPaySumChangedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CounterCard));

			IsCounterIconVisibleProperty = DependencyProperty.Register("IsCounterIconVisible", typeof(bool), typeof(CounterCard), new PropertyMetadata(false, PropertyChangedCallback));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(CounterCard), new FrameworkPropertyMetadata(typeof(CounterCard)));
		}

		public CounterCard()
		{
			Unloaded += CounterCard_Unloaded;
			Loaded += CounterCard_Loaded;
		}

		private void CounterCard_Loaded(object sender, RoutedEventArgs e)
		{
			// Remove-then-add keeps a single subscription, whether or not the counter was still
			// attached when the card reloads.
			if (Counter != null)
			{
				Counter.PropertyChanged -= Counter_PropertyChanged;
				Counter.PropertyChanged += Counter_PropertyChanged;
			}
			// The Unloaded handler removes itself, so it is re-added here for the next unload.
			Unloaded -= CounterCard_Unloaded;
			Unloaded += CounterCard_Unloaded;
		}

		private void CounterCard_Unloaded(object sender, RoutedEventArgs e)
		{
			// Detaches from the current counter. The handler is attached again when Counter
			// changes or when the card reloads.
			if (Counter != null)
				Counter.PropertyChanged -= Counter_PropertyChanged;
			Unloaded -= CounterCard_Unloaded;
		}

		#endregion

		#region Свойства
		
		#region IsActive

		public static readonly DependencyProperty IsActiveProperty;

		/// <summary>
		/// Показатель является ли данный объект активным (т.е. редактируемым) или явлется статическим 
		/// </summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		#endregion

		#region Counter

		public static readonly DependencyProperty CounterProperty;

		/// <summary>
		/// Счетчик
		/// </summary>
		public Garvifen.BusinessObjects.CommunalProperties.Counter Counter
		{
			get { return (Garvifen.BusinessObjects.CommunalProperties.Counter)GetValue(CounterProperty); }
			set { SetValue(CounterProperty, value); }
		}

		#endregion

		#region IsSlimView

		public static readonly DependencyProperty IsSlimViewProperty;

		/// <summary>
		/// Показатель того, является ли счетчик статичным
		/// </summary>
		public bool IsSlimView
		{
			get { return (bool)GetValue(IsSlimViewProperty); }
			set { SetValue(IsSlimViewProperty, value); }
		}

		#endregion

		#region Событие на изменение суммы оплаты по счетчику

		public static readonly RoutedEvent CounterPaySumChangedEvent;

		public event RoutedEventHandler CounterPaySumChanged
		{
			add { AddHandler(CounterPaySumChangedEvent, value); }
			remove { RemoveHandler(CounterPaySumChangedEvent, value); }
		}

		/// <summary>
		/// The arguments carry only the routed event, with this card as the source.
		/// </summary>
		private void RaiseCounterPaySumChangedRoutedEvent()
		{
			var newEventArgs = new RoutedEventArgs(CounterPaySumChangedEvent);
			RaiseEvent(newEventArgs);
		}

		#endregion

		#region IsCounterIconVisible

		public static readonly DependencyProperty IsCounterIconVisibleProperty;

		/// <summary>
		/// Показатель видимости иконки процесса оплаты/недоступность 
		/// </summary>
		public bool IsCounterIconVisible
		{
			get { return (bool)GetValue(IsCounterIconVisibleProperty); }
			set { SetValue(IsCounterIconVisibleProperty, value); }
		}

		#endregion

		#endregion

		#region Методы

		public override void OnPropertyUpdated(DependencyPropertyChangedEventArgs args)
		{
			if (args.Property.Name == "Counter")
			{
				// Detaching from the old counter stops it from raising this card's event after it
				// has been replaced.
				if (args.OldValue != null)
				{
					var counter = args.OldValue as Garvifen.BusinessObjects.CommunalProperties.Counter;
					if (counter != null)
					{
						counter.PropertyChanged -= Counter_PropertyChanged;
					}
				}
				if (args.NewValue != null)
				{
					// The derived flags are only set for a non-null counter; setting Counter to
					// null keeps their previous values. IsSlimView is true when the counter has no
					// tariff, and the icon shows for any CounterType other than None.
					Counter.PropertyChanged += Counter_PropertyChanged;
					IsSlimView = !Counter.Tariff.HasValue;
					IsCounterIconVisible = Counter.CounterType != Garvifen.BusinessObjects.CommunalProperties.CounterType.None;
				}
			}
			base.OnPropertyUpdated(args);
		}

		private void Counter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Other property names are ignored; only PaySum raises the routed event.
			if (e.PropertyName == "PaySum")
				RaiseCounterPaySumChangedRoutedEvent();
		}

		#endregion
	}
}
