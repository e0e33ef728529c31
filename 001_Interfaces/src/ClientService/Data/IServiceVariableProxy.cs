using Garvifen.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Interfaces.ClientService.Data
{
    public interface IServiceVariableProxy
    {
        IList<Variable> Variables { get; }

        /// <summary>
        /// Указатель на конкретную переменную во всех переменных
        /// </summary>
        /// <param name="name"></param>
        /// <returns>Значение переменной</returns>
        object this[string name] { get; set; }

        /// <summary>
        /// Set-only: a value written with a VariableType is read back through this[string name].
        /// </summary>
        object this[string name, VariableType type] { set; } 

        /// <summary>
        /// Метод, возвращающий значение переменной, указанного типа
        /// </summary>
        T ValueFor<T>(string name) where T : class;

        bool HasVariable(string name);

        bool HasVariable<T>(string name, T value);

        bool HasNotNullVariable(string name);

        /// <summary>
        /// Метод удалениия определенной переменной из всех переменных
        /// </summary>
        /// <param name="name">Название переменной</param>
        /// <returns>Значение, указывающее удаление переменной</returns>
        bool Remove(string name);

        void RemoveWhere(Func<Variable, bool> expr);

        /// <summary>
        /// The class constraint here and on ValueFor rules out value types such as int or decimal;
        /// read those through the string indexer.
        /// </summary>
        T JsonValueFor<T>(string name) where T : class;
    }
}
