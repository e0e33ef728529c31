using System;
using System.Collections.Generic;
using Dispatcher.Context;

namespace Dispatcher.Controls
{
    /// <summary>
    /// Keeps one view model of each type for the client's session, so that a page opened again
    /// (going back, say) finds what was entered before. The models are dropped when the client
    /// service context is cleared.
    /// </summary>
    public static class VariableCachedData
    {
        private static readonly Dictionary<Type, object> Models = new Dictionary<Type, object>();
        private static bool _subscribed;

        public static T ModelFor<T>() where T : new()
        {
            return ModelFor(() => new T());
        }

        /// <summary>The cached model of the type, made by create the first time.</summary>
        public static T ModelFor<T>(Func<T> create)
        {
            lock (Models)
            {
                SubscribeToContextCleared();
                if (Models.TryGetValue(typeof(T), out var model))
                {
                    return (T)model;
                }

                var created = create();
                Models[typeof(T)] = created;
                return created;
            }
        }

        /// <summary>Drops the cached model of the type: the next ModelFor makes a new one.</summary>
        public static void InvalidateCache<T>()
        {
            lock (Models)
            {
                Models.Remove(typeof(T));
            }
        }

        private static void SubscribeToContextCleared()
        {
            if (_subscribed)
            {
                return;
            }

            _subscribed = true;
            ModuleContext.ClientServiceManager.ContextCleared += (sender, args) =>
            {
                lock (Models)
                {
                    Models.Clear();
                }
            };
        }
    }
}
