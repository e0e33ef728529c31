/*
 * Serves typed configuration values per service from a dictionary of service parameter arrays
 * keyed by service id, taken from the lazily resolved IDBServiceManager. Every GetValue overload
 * funnels into GetXmlValue, which picks the service's array, optionally narrows it to a complex
 * parameter whose StringValue equals the target name, finds a non-complex parameter by Name and
 * converts its StringValue to the requested type. Overloads without a service id use the current
 * item of the client service manager. Until Load or Reload fills Data, every lookup returns its
 * default.
 */
namespace Repositories.Dictionary
{
    using Interfaces;
    using Interfaces.ClientService;
    using Interfaces.ClientService.Data;
    using Interfaces.DB;
    using Garvifen.BusinessObjects.Client;
    using Repositories;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Utilities;
using Utilities.ExtensionHelpers;

public class XmlDictionary : Repository, IServiceParametersProvider
	{
		private IDBServiceManager serviceDataProvider;
		private IClientServiceManager _serviceManager;

		protected IDBServiceManager ServiceDataProvider
		{
			// Resolved through DependencyManager on first access and cached in the field, so later
			// calls reuse the same instance.
			get { return serviceDataProvider ?? (serviceDataProvider = DependencyManager.Resolve<IDBServiceManager>()); }
		}
		public IDictionary<int, IServiceParameter[]> Data { get; set; }

		protected IClientServiceManager ServiceManager
		{
			get { return _serviceManager ?? (_serviceManager = DependencyManager.Resolve<IClientServiceManager>()); }
		}
		/// <summary>
		/// Set by derived classes through the protected constructor to say which dictionary this
		/// instance represents.
		/// </summary>
		protected DictionaryName Dictname = DictionaryName.Unknown;
		protected XmlDictionary(DictionaryName dictionaryName)
		{
			Dictname = dictionaryName;
		}
			
		/// <summary>
		/// Unlike Load, a failure here is logged and swallowed, leaving whatever Data held before.
		/// </summary>
		public void Reload()
		{
			try
			{
				Data = ServiceDataProvider.ServiceDataDictionary;
			}
			catch (Exception exc)
			{
                Logger.Error("XmlDictionary Reload Error", exc );
			}
		}
		public void Load()
		{
			Data = ServiceDataProvider.ServiceDataDictionary;
		}
		public void Unload()
		{
			// Empties Data in place instead of setting it to null, so later lookups find no
			// service id and return their defaults.
			Data.Clear();
		}
		private int CurrentServiceId
		{
			// Falls back to 0 when the manager resolves to null or has no current item, so lookups
			// then read the entries stored under id 0, if any.
			get { return ServiceManager?.CurrentItem?.ServiceId ?? 0; }
		}
		public int ServiceId
		{
			get { return CurrentServiceId; }
		}

		/// <summary>
		/// A null from the lookup becomes default(T), for example 0 for int; any other value is
		/// cast directly, with no further conversion.
		/// </summary>
		private T SafeValue<T>(object value)
		{
			if (value != null)
				return (T) value;
			return default(T);
		}

		public T GetValue<T>(string property)
		{
			// With a null default, a missing value comes back as default(T) through SafeValue.
			object value = GetValue(CurrentServiceId, string.Empty, property, null, typeof (T));
			return SafeValue<T>(value);
		}
		public T GetValue<T>(string property, T defaultValue)
		{
			object value = GetValue(CurrentServiceId, string.Empty, property, defaultValue, typeof(T));
			return SafeValue<T>(value);
		}

		public T GetValue<T>(int serviceID, string property)
		{
			object value = GetValue(serviceID, string.Empty, property, null, typeof(T));
			return SafeValue<T>(value);
		}
		public T GetValue<T>(string targetName, string property)
		{
			object value = GetValue(CurrentServiceId, targetName, property, default(T), typeof(T));
			return SafeValue<T>(value);
		}
		public T GetValue<T>(int serviceID, string targetName, string property)
		{
			object value = GetValue(serviceID, targetName, property,default(T), typeof(T));
			return SafeValue<T>(value);
		}
		public T GetValue<T>(string targetName, string propertyName, T defaultValue)
		{
			object value = GetValue(CurrentServiceId, targetName, propertyName, defaultValue, typeof(T));
			return SafeValue<T>(value);
		}
		public T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue)
		{
			object value = GetValue(serviceId, targetName, propertyName, defaultValue, typeof(T));
			return SafeValue<T>(value);
		}
		public object GetValue(int serviceId, string targetName, string propertyName, object defaultValue, Type type)
		{
			return GetXmlValue(serviceId, targetName, propertyName, defaultValue, type);
		}
		private object GetXmlValue(int id, string targetName, string propertyName, object defaultValue, Type type)
		{
			try
			{
				// Any exception in the lookup or in ConvertToType ends in the catch below and also
				// yields defaultValue.
				if (Data == null || !Data.ContainsKey(id) || string.IsNullOrEmpty(propertyName))
					return defaultValue;
				IServiceParameter[] parameters = Data[id];
				// When a target is named but no complex parameter carries that StringValue,
				// control reaches the final return of defaultValue; the top level is not searched
				// instead.
				if (!string.IsNullOrEmpty(targetName))
				{
					IServiceParameter node = parameters.FirstOrDefault(o => o.IsComplex && o.StringValue == targetName);
					if (node != null)
						return GetPropertyValue(node.InnerParameters, propertyName, defaultValue, type);
				}
				else
					return GetPropertyValue(parameters, propertyName, defaultValue, type);
				return defaultValue;
			}
			catch 
			{
				return defaultValue;
			}
		}
		private object GetPropertyValue(IEnumerable<IServiceParameter> data, string propertyName, object defaultValue, Type type)
		{
			IServiceParameter valueNode = data.FirstOrDefault(o => !o.IsComplex && o.Name == propertyName);
			if (valueNode != null)
				return ConvertToType(valueNode.StringValue, defaultValue, type);
			return defaultValue;
		}
		private object ConvertToType(object obj, object defaultValue, Type type)
		{
			if (obj != null)
			{
				// An exact type match is returned untouched, for example a string requested as
				// string.
				if (type == obj.GetType())
					return obj;

				if (type == typeof(bool))
				{
					var valueStr = obj as string;
					if (valueStr != null)
					{
						// Matching happens after trimming and lowercasing, so " Yes " gives true
						// and "NO" gives false; unrecognised strings fall through to the
						// TypeConverter below.
						valueStr = valueStr.Trim().ToLowerInvariant();
						if (valueStr == "1" || valueStr == "true" || valueStr == "yes")
							return true;

						if (valueStr == "0" || valueStr == "false" || valueStr == "no")
							return false;
					}

					if (obj is int)
					{
						var value = (int)obj;
						return value != 0;
					}

					if (obj is byte)
					{
						var value = (byte)obj;
						return value != 0;
					}

					if (obj is bool)
					{
						var value = (bool)obj;
						return value;
					}
				}
				// All other target types, and bool inputs not handled above, use the converter
				// registered for the target type.
				TypeConverter typeConverter = TypeDescriptor.GetConverter(type);
				return typeConverter.ConvertFrom(obj);
			}
			return defaultValue;
		}




		protected enum DictionaryName
		{
			ServiceDictionary=0,
			GroupDictionary=1,
			ThemsDictionary=2,
			Unknown=3
		}
	}
}
