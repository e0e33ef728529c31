/*
 * The page code and view models here serve order pages. OrdersList takes its OrdersListViewModel
 * from VariableCachedData and uses it both as the binding source and as its InitializeOnLoad
 * model. Initialize reads the "orders" variable as a JSON list of products and converts each one
 * to a client service. It then exposes the services together with totals and a pay command.
 * OrderProductsViewModel holds the products of one order and derives its cost and unpaid amount
 * from them. It re-raises Cost and Products whenever the product list changes.
 */
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Primitive;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MiddlewarePages;
using Dispatcher.Xaml.MiddlewarePages.Models;
using Dispatcher.Xaml.PersonalArea.Factories;
using Interfaces;
using Interfaces.ClientService;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MiddlewarePages
{
	/// <summary>
	/// Логика взаимодействия для OrdersList.xaml
	/// </summary>
	public partial class OrdersList
	{
		public OrdersList()
		{
			InitializeComponent();
			// The same cached model instance is assigned to both DataContext and InitializeOnLoad.
			// Bindings therefore see the list that Initialize builds.
			var model = VariableCachedData.ModelFor<OrdersListViewModel>();
			DataContext = model;
			InitializeOnLoad = model;
			
		}
	}
}
namespace Dispatcher.Xaml.MiddlewarePages.Models
{
	/// <summary>
	/// OrderProductsViewModel describes one order: its service, its products, the amounts and flags
	/// for display and selection, and the variables it carries.
	/// </summary>
	public class OrderProductsViewModel : IClientServiceConvertible, INotifyPropertyChanged
	{
		#region Constructors

		public OrderProductsViewModel()
		{
			Products = new BindingList<Product>();
			// Removing the handler before adding it keeps PropertiesChanged attached only once to
			// this list.
			Products.ListChanged -= PropertiesChanged;
			Products.ListChanged += PropertiesChanged;
		}

		#endregion

		#region Properties

		public int ServiceId { get; set; }
		public string Name { get; set; }
		public string NameDescription { get; set; }

		private decimal? _cost;
		public decimal? Cost
		{
			// RecalculateCost decides which source wins. When it is set, the sum of product costs
			// is used, and _cost only when Products is null. Otherwise _cost is used, and the sum
			// only when _cost is null. Example: _cost 100 and products costing 30 and 40 give 70
			// with RecalculateCost and 100 without.
			get { return RecalculateCost ? Products?.Sum(x => x.Cost) ?? _cost : _cost ?? Products?.Sum(x => x.Cost); }
			set
			{
				_cost = value;
				OnPropertyChanged();
			}
		}

		public decimal? PaidAmount { get; set; }
		public string PropsStr { get; set; }
		public string PropsStrHidden { get { return string.Empty; } }

		private bool _isSelected = false;
		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
				OnPropertyChanged();
			}
		}
		public bool AllowSelection { get; set; }
		public bool AllowEdit { get; set; }
		/// <summary>
		/// This is true when Products is null, empty, or every product has AutoProceed set.
		/// </summary>
		public bool AutoProceed { get{ return Products?.All(p => p.AutoProceed) ?? true; }}
		public bool ProhibitEditingOnMultipleServicesPage { get; set; }
		public bool SkipOrdersProducts { get; set; }
		public IList<Variable> Variables { get; set; }
		public BindingList<Product> Products { get; set; }
		public decimal? PayAmount
		{
			get
			{
				var amount = Cost;
				var paid = PaidAmount;
				// The amount still to pay is Cost minus PaidAmount, so Cost 100 and PaidAmount 40
				// give 60. If either value is null, the result is null rather than a guess.
				return amount.HasValue && paid.HasValue ? amount.Value - paid.Value : (decimal?)null;
			}
		}
		public IList<Commission> CommissionsOverride { get; set; }
		public long PayId { get; set; }
		public bool ConvertProductsToServices { get; set; }
		public bool UseRadioButtonToSelect { get; set; }
		public bool HideNameLabel { get; set; }
		public bool HidePaidAmount { get; set; }
		public bool HideSumLabel { get; set; }
		public bool HideTotalOrdersCount { get; set; }
		public bool HideTotalSum { get; set; }


		public string AmountAlert {
			get
			{
				// The alert is the value of the variable named "amount_alert" as a string. It is
				// null when Variables is null, the variable is absent, or its value is null.
				string alert = Variables?.FirstOrDefault(x => x.Name == "amount_alert")?.Value?.ToString();
				return alert;
			}
	}

		public bool RecalculateCost { get; set; }

		#endregion

		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		[Controls.Annotations.NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Any add, remove or item change in Products re-raises Cost, because Cost is computed from
		/// the list. It also re-raises Products for bindings on the list.
		/// </summary>
		private void PropertiesChanged(object sender, ListChangedEventArgs e)
		{
			OnPropertyChanged("Cost");
			OnPropertyChanged("Products");
		}
		#endregion
	}

	/// <summary>
	/// OrdersListViewModel builds the list of client services for the "orders" variable and the
	/// command that pays for them.
	/// </summary>
	public class OrdersListViewModel : PageVM, IInitializableModel
	{
		#region Fields
		private BindingList<IClientService> _sourceList;
		private Controls.Commands.RelayCommand _payCommand;
		#endregion Fields

		#region Properties

		public decimal? TotalOrdersCount => SourceList?.Count;
		/// <summary>
		/// Each service counts its UserMoneyInput, else its PayMax, else 0. Example: one service
		/// with input 50 and one with no input and PayMax 200 give 250.
		/// </summary>
		public decimal? TotalSum => SourceList?.Sum(x => x.UserMoneyInput ?? x.Service.Service.PayMax ?? 0);
		
		public Controls.Commands.RelayCommand PayCommand
		{
			get { return _payCommand; }
			set
			{
				_payCommand = value;
				NotifyPropertyChanged("PayCommand");
			}
		}

		public BindingList<IClientService> SourceList
		{
			get { return _sourceList; }
			private set
			{
				// The same list is ignored. A new list re-raises the two totals, which are
				// computed from SourceList.
				if (_sourceList == value)
					return;
				_sourceList = value;
				NotifyPropertyChanged("SourceList");
				NotifyPropertyChanged("TotalSum");
				NotifyPropertyChanged("TotalOrdersCount");
			}
		}
		#endregion Properties

		public void Initialize()
		{
			// The "orders" variable must hold a JSON array of products. Each product becomes one
			// client service, in the same order.
			var orders = JsonConvert.DeserializeObject<List<Product>>(Variables.ValueFor<string>("orders"));
			var clientServices = new List<IClientService>(orders.Count);
			foreach (var order in orders)
			{
				var cs = Converters.ClientServiceConverter.ConvertToClientService(order);
				// One product whose service cannot be converted abandons the whole list. The page
				// goes back, a message box is shown, and SourceList and PayCommand stay unset.
				if (cs == null)
				{
					Logger.Error($"Услуга недоступна в связи с тем, что полученный serviceId {order.ServiceId} " +
						$"продукта {order.Name} отсутствует базе.");
					Commands.WindowCommands.LoadPreviousPage.Execute(null);
					UIDispatcher.ShowTextMessageBox(1912, 30, true);
					return;
				}
				clientServices.Add(cs);
			}

			SourceList = new BindingList<IClientService>(clientServices);
			// The pay command is built over the finished list with the page's RequisitesValidator,
			// so it must come after SourceList is assigned.
			PayCommand = PayCommandsFactory.CreatePayCommand(SourceList, RequisitesValidator, false);
		}
	}
}
