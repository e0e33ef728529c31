using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalStorage.StorageMembers.BaseMember
{
    /// <summary>
    /// One named section of the local storage: values kept by key, written to the storage file
    /// by StorageManager.Save.
    /// </summary>
    public abstract class BaseStorageMember
    {
        private readonly object _locker = new object();

        [JsonProperty]
        private Dictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();

        /// <summary>
        /// The stored value, or null when the key is absent.
        /// </summary>
        public T? Value<T>(string key) where T : struct
        {
            lock (_locker)
            {
                JToken token;
                return Values.TryGetValue(key, out token) ? token.ToObject<T>() : (T?)null;
            }
        }

        /// <summary>
        /// The stored value, or default(T) when the key is absent.
        /// </summary>
        public T GetValue<T>(string key)
        {
            lock (_locker)
            {
                JToken token;
                return Values.TryGetValue(key, out token) ? token.ToObject<T>() : default(T);
            }
        }

        public void SetValue<T>(string key, T value)
        {
            lock (_locker)
            {
                Values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
        }

        public void RemoveValue(string key)
        {
            lock (_locker)
            {
                Values.Remove(key);
            }
        }
    }
}
