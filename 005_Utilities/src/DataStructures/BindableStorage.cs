/*
 * Holds named Variable values that are read and written by name through indexers, and checked or
 * removed by name; a storage built with a VariableType sees only variables of that type in its
 * lookups. Every write goes through the two-argument indexer, which adds or updates an entry and
 * then raises PropertyChanged with "Item[]" so that bindings to the indexer reread their values.
 * The indexers match names exactly, while HasVariable, HasNotNullVariable and Remove ignore case.
 * ValueFor and JsonValueFor build on the getter: the first casts the value, the second parses a
 * stored string as JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Interfaces.DataStructures;
using Newtonsoft.Json;
using Garvifen.BusinessObjects;

namespace Utilities.DataStructures
{
    public class BindableStorage : IBindableStorage, INotifyPropertyChanged
    {
        /// <summary>
        /// The list is public, so items added or removed through it skip both the lock and the
        /// change notification.
        /// </summary>
        public IList<Variable> Variables { get; private set; } = new List<Variable>();

        public BindableStorage()
        {
        }

        public BindableStorage(VariableType filterType)
        : this()
        {
            _variableFilter = filterType;
        }

        /// <summary>
        /// Null means no filter: variables of every type are visible.
        /// </summary>
        private readonly VariableType? _variableFilter;

        public object this[string name]
        {
            get
            {
                lock (lockObj)
                {
                    // Takes the first variable whose name matches exactly and, with a filter,
                    // whose type matches, so a same-named variable of another type earlier in the
                    // list is passed over; gives null when nothing matches.
                    return
                        Variables
                        .FirstOrDefault(x =>
                        {
                            if (x.Name == name)
                            {
                                if (_variableFilter.HasValue)
                                {
                                    return x.VarType == _variableFilter.Value;
                                }
                                return true;
                            }
                            return false;
                        })?
                        .Value;
                }
            }
            set
            { lock (lockObj)
                { 
                    // Without a filter the variable is stored as default(VariableType); taking the
                    // lock again here works because Monitor locks are re-entrant on the same
                    // thread.
                    this[name, _variableFilter ?? default(VariableType)] = value;
                }
            }
        }

        public object this[string name, VariableType type]
        {
            set
            {
                lock (lockObj)
                {
                    // Looks up by exact name only, ignoring the filter, so an existing name is
                    // overwritten and retyped rather than duplicated: with filter X and a variable
                    // "a" of type Y, this["a"] = 1 leaves one "a" of type X.
                    var variable = Variables.FirstOrDefault(x => x.Name == name);
                    if (variable == null)
                    {
                        Variables.Add(new Variable(name, value, type));
                    }
                    else
                    {
                        variable.Value = value;
                        variable.VarType = type;
                    }
                }

                // Raised after the lock is released, and also when the new value equals the old
                // one.
                NotifyPropertyChanged("Item[]");
            }
        }

        public T ValueFor<T>(string name)
        where T : class
        {
            // The as cast yields null when the name is missing or the value is not a T, which is
            // why T is limited to classes.
            return this[name] as T;
        }

        public T JsonValueFor<T>(string name) where T : class
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            var value = ValueFor<string>(name);

            if (string.IsNullOrEmpty(value))
            {
                // A missing, null or empty string gives null rather than an error.
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(value);
            }
            catch (Exception)
            {
                // Malformed JSON is swallowed and also gives null.
                return default(T);
            }
        }

        public bool HasVariable(string name)
        {
            return Variables.Any(o =>
            {
                if (String.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_variableFilter.HasValue)
                    {
                        return o.VarType == _variableFilter.Value;
                    }
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// True only when a variable whose name matches and that passes the filter holds a T equal
        /// to value; a stored null never matches because the is test fails on null.
        /// </summary>
        public bool HasVariable<T>(string name, T value)
        {
            return Variables != null && Variables.Any(o =>
            {
                if (String.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!_variableFilter.HasValue || o.VarType == _variableFilter.Value)
                    {
                        if (o.Value is T)
                        {
                            var valueT = (T)o.Value;
                            return valueT.Equals(value);
                        }
                    } 
                }
                return false;
            });
        }

        public bool HasNotNullVariable(string name)
        {
            // With a filter, a same-named variable of another type does not count, even when its
            // value is set.
            return Variables.Any(o =>
            {
                if (String.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_variableFilter.HasValue)
                    {
                        if (o.VarType == _variableFilter.Value)
                        {
                            return o.Value != null;
                        }
                    }
                    else
                    {
                        return o.Value != null;
                    } 
                }
                return false;
            });
        }

        public bool Remove(string name)
        {
            lock (lockObj)
            {
                var variable = Variables.FirstOrDefault(x =>
                {
                    if (String.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (_variableFilter.HasValue)
                        {
                            return x.VarType == _variableFilter.Value;
                        }
                        return true;
                    }
                    return false;
                });

                if (variable == null)
                {
                    return false;
                }

                // Removes only the first match, so a second variable whose name differs only in
                // case stays.
                Variables.Remove(variable);
                return true;
            }
        }

        public void RemoveWhere(Func<Variable, bool> expr)
        {
            lock (lockObj)
            {
                // ToArray takes a snapshot of the matches so the list is not changed while Where
                // is still enumerating it; the predicate sees every variable, whatever the filter.
                foreach (var variable in Variables.Where(expr).ToArray())
                {
                    Variables.Remove(variable);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            // Copying the delegate first keeps a handler removed on another thread from leaving
            // null between the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Static, so every instance shares this one lock; only the indexers, Remove and RemoveWhere
        /// take it.
        /// </summary>
        private static object lockObj = new object();
    }
}
