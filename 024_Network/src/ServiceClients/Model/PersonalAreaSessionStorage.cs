/*
 * Caches values loaded on demand under keys built as keyPrefix plus the caller's key. The storage
 * is static, so all instances with the same T share it and Clear on any one empties entries for
 * all of them.
 */
using System;
using Utilities.DataStructures;

namespace Network.ServiceClients.Model
{
	public class PersonalAreaSessionStorage<T>
	{
		private static readonly ExpirationDictionary<T> ValueStorage = new ExpirationDictionary<T>();

		private readonly Func<T> _loader;
		private readonly string _keyPrefix;

		public PersonalAreaSessionStorage(Func<T> loader, string keyPrefix)
		{
			_loader = loader;
			_keyPrefix = keyPrefix;
		}

		public bool IsWarmedUp(string key)
		{
			return ValueStorage.Get(_keyPrefix + key) != null;
		}

		public T GetValue(string key)
		{
			// A miss, including a stored null, calls the loader again and stores its result.
			var value = ValueStorage.Get(_keyPrefix + key);
			if (value != null)
				return value;

			value = _loader();
			ValueStorage.Add(_keyPrefix + key, value);
			return value;
		}

		public void Clear()
		{
			ValueStorage.Clear();
		}
	}
}
