/*
 * OrdersProductsList takes its OrdersProductsListViewModel from VariableCachedData. The same
 * instance serves as its binding source and as its InitializeOnLoad model.
 */
using System.Windows;
using AuthorizeLocker;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Primitive;
using Dispatcher.Converters;
using Dispatcher.Helpers;
using Dispatcher.Xaml.MiddlewarePages.Models;
using Dispatcher.Xaml.PersonalArea.Factories;
using Interfaces;
using Interfaces.ClientService;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Service;
using Utilities;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.MiddlewarePages
{
	/// <summary>
	/// Логика взаимодействия для OrdersProductsList.xaml
	/// </summary>
	public partial class OrdersProductsList
	{
		public OrdersProductsList()
		{
			InitializeComponent();
			var model = VariableCachedData.ModelFor<OrdersProductsListViewModel>();
			DataContext = model;
			InitializeOnLoad = model;
		}
	}
}
