using System.Collections.Generic;
using Garvifen.BusinessObjects;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Utilities;

namespace Dispatcher.Controls.Base
{
	/// <summary>
	/// Base of the screens: gives them the client's current service and its variables.
	/// Variables are all the current service's variables, UserVariables only those the client
	/// entered, GlobalVariables those kept across services.
	/// </summary>
	public class PageBase : BaseContentControl
	{
		private static IClientServiceManager _clientServiceManager;

		protected IClientServiceManager ClientServiceManager =>
			_clientServiceManager ?? (_clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());

		protected IClientServiceContext ClientServiceContext => ClienServiseContext;

		public IClientService ClientService => ClientServiceManager.CurrentItem;

		public IServiceVariableProxy Variables => ClientServiceContext.AllVariables;

		public IServiceVariableProxy UserVariables => ClientServiceContext.UserVariables;

		public IList<Variable> GlobalVariables => ClientServiceManager.GlobalVariables;
	}
}
