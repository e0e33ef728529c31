/*
 * Holds the current client session state: a token plus values stored per token. The token sits in
 * an ExpirationItem; phone number, selected template, template name and client data live in
 * ExpirationDictionary instances keyed by the current Token. Each getter therefore returns
 * whatever was saved under the token set at the time of the call. Clear resets the token to an
 * empty string and empties only the phone-number storage. Login tasks form a separate
 * ExpirationList that callers fill, read and clear.
 */
using System;
using System.Collections.Generic;
using Garvifen.BusinessObjects.Client;
using Garvifen.BusinessObjects.KioskApi.Data;
using Utilities.DataStructures;


namespace Network.ServiceClients.Model
{
	public class PersonalAreaSession
	{
		public string Token
		{
			get { return _token.Value; }
			set { _token.Value = value; }
		}

		public string ClientPhoneNumber
		{
			get { return _clientPhoneNumberStorage.Get(Token); }
			set { _clientPhoneNumberStorage.Add(Token, value); }
		}

		public ClientTemplate SelectedTemplate
		{
			get { return _selectedTemplate.Get(Token); }
			set { _selectedTemplate.Add(Token, value); }
		}

		public string TemplateName
		{
			get { return _templateName.Get(Token); }
			set { _templateName.Add(Token, value); }
		}

		public ClientData Client
		{
			get { return _client.Get(Token); }
			set { _client.Add(Token, value); }
		}

		public void Clear()
		{
			_token.Value = "";
			_clientPhoneNumberStorage.Clear();
		}

		public void ExecuteOnLogin(Action action)
		{
			_onLoginTasks.Add(action, 10);
		}

		public IEnumerable<Action> GetOnLoginTasks()
		{
			return _onLoginTasks.GetValues();
		}

		public void ClearLoginTasks()
		{
			_onLoginTasks.Clear();
		}

		private readonly ExpirationItem<string> _token = new ExpirationItem<string>();
		private readonly ExpirationDictionary<string> _clientPhoneNumberStorage = new ExpirationDictionary<string>();
		private readonly ExpirationDictionary<ClientTemplate> _selectedTemplate = new ExpirationDictionary<ClientTemplate>();
		private readonly ExpirationDictionary<string> _templateName = new ExpirationDictionary<string>();
		private readonly ExpirationDictionary<ClientData> _client = new ExpirationDictionary<ClientData>();

		private readonly ExpirationList<Action> _onLoginTasks = new ExpirationList<Action>();
	}
}
