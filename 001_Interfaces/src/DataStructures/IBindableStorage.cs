using System.Collections.Generic;
using Garvifen.BusinessObjects;

namespace Interfaces.DataStructures
{
    /// <summary>
    /// Named values that screens bind to (overridden UIDs and UI texts of a service).
    /// </summary>
    public interface IBindableStorage
    {
        IList<Variable> Variables { get; }

        object this[string name] { get; set; }

        object this[string name, VariableType type] { set; }

        T ValueFor<T>(string name) where T : class;

        bool HasVariable(string name);
    }
}
