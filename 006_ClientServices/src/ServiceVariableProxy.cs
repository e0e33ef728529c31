using System;
using System.Collections.Generic;
using System.Linq;
using Garvifen.BusinessObjects;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Newtonsoft.Json;
using Utilities;
using Utilities.ExtensionHelpers;

namespace ClientServices
{
    /// <summary>
    /// The variables of one client service: the one given, or else the session's current service
    /// at the time of each call. With a type, only variables of that type are seen, and new values
    /// are stored with it.
    /// </summary>
    internal class ServiceVariableProxy : IServiceVariableProxy
    {
        private readonly IClientService _service;
        private readonly VariableType? _type;

        public ServiceVariableProxy()
        {
        }

        public ServiceVariableProxy(VariableType type)
        {
            _type = type;
        }

        public ServiceVariableProxy(IClientService service)
        {
            _service = service;
        }

        /// <summary>
        /// Resolved on every access, so without a fixed service the proxy follows whichever service
        /// is current; a null CurrentItem makes later calls throw.
        /// </summary>
        private IClientService Service => _service ?? DependencyManager.Resolve<IClientServiceManager>().CurrentItem;

        private IEnumerable<Variable> Seen => Service.Variables.Where(o => _type == null || o.VarType == _type);

        /// <summary>
        /// Without a type this is the service's own list, so edits reach the service. With a type
        /// it is a copy, and edits to it are lost.
        /// </summary>
        public IList<Variable> Variables => _type == null ? Service.Variables : Seen.ToList();

        public object this[string name]
        {
            // Returns the first match by name, giving null both when it is missing and when its
            // value is null.
            get { return Seen.FirstOrDefault(o => o.Name == name)?.Value; }
            set
            {
                // Untyped writes use the service's plain indexer, while typed proxies store the
                // value under their type.
                if (_type == null)
                    Service[name] = value;
                else
                    Service[name, _type.Value] = value;
            }
        }

        /// <summary>
        /// Write-only, and it ignores the proxy's own type.
        /// </summary>
        public object this[string name, VariableType type]
        {
            set { Service[name, type] = value; }
        }

        public T ValueFor<T>(string name) where T : class
        {
            return Seen.ValueFor<T>(name);
        }

        public bool HasVariable(string name)
        {
            return Seen.HasVariable(name);
        }

        /// <summary>
        /// Compares with object.Equals, so a boxed int 5 does not equal a long 5.
        /// </summary>
        public bool HasVariable<T>(string name, T value)
        {
            return Seen.Any(o => o.Name == name && Equals(o.Value, value));
        }

        public bool HasNotNullVariable(string name)
        {
            return Seen.Any(o => o.Name == name && o.Value != null);
        }

        public bool Remove(string name)
        {
            // True if at least one variable of that name, within the type filter, was removed; all
            // such matches go.
            return Service.Variables.RemoveWhere(o => o.Name == name && (_type == null || o.VarType == _type)) > 0;
        }

        public void RemoveWhere(Func<Variable, bool> expr)
        {
            // The type filter runs first, so expr sees only variables of the proxy's type.
            Service.Variables.RemoveWhere(o => (_type == null || o.VarType == _type) && expr(o));
        }

        public T JsonValueFor<T>(string name) where T : class
        {
            var value = this[name];
            // A value already of type T is returned as is and a string is parsed as JSON; any
            // other value gives null, and malformed JSON throws.
            return value as T ?? (value is string json ? JsonConvert.DeserializeObject<T>(json) : null);
        }
    }
}
