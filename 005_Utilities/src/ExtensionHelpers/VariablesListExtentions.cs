/*
 * Reads, writes, removes and sets aside named values in lists of Variable objects, and compares
 * detail names that may carry the "fin_" prefix. Lookups take the first item whose Name matches
 * exactly, case included, and, when a VariableType is given, whose VarType equals it. Class-typed
 * reads use "as" and struct-typed reads use "is", so a value of another runtime type reads as
 * missing. The Pop and Remove methods delete the match from the list, while MoveToReserv copies a
 * value under the name plus "_reserv" for the Reserv methods to read back. SetValue and
 * MoveToReserv take one static lock shared by all lists; the other methods take no lock, and the
 * IClientService overloads cast the service to IClientServiceConvertible and work on its Variables
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.ClientService;
using Interfaces.ClientService.Data;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Client;

namespace Utilities.ExtensionHelpers
{
    public static class VariablesListExtentions
    {
        /// <summary>
        /// One lock object shared by every list this class touches, so SetValue and MoveToReserv on
        /// different lists still wait on each other; MoveToReserv calls SetValue while holding it,
        /// which works because C# locks are re-entrant on the same thread.
        /// </summary>
        static object _locker = new object();
        /// <summary>
        /// Suffix that MoveToReserv appends to form the reserve name, so "tel_number" is reserved
        /// as "tel_number_reserv".
        /// </summary>
        const string PostFix = "_reserv";
        /// <summary>
        /// Prefix of the copies of details that a financial system keeps ("fin_tel_number" for
        /// "tel_number").
        /// </summary>
        const string FinPrefix = "fin_";

        /// <summary>
        /// Names match ignoring case and the "fin_" prefix: "fin_tel_number" matches "tel_number".
        /// </summary>
        public static bool CompareVariableName(this string name, string otherName)
        {
            // Two null names compare equal, since both sides become null before string.Equals.
            return string.Equals(name?.RemovePrefix(FinPrefix), otherName?.RemovePrefix(FinPrefix), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Like HasVariable, with names compared by CompareVariableName.
        /// </summary>
        public static bool HasVariableName<T>(this IEnumerable<T> items, string name) where T : Variable
        {
            return items != null && items.Any(o => o.Name.CompareVariableName(name));
        }

        /// <summary>
        /// The detail names together with their "fin_" copies.
        /// </summary>
        public static List<string> GetExtendedDetailsForCheckingDuplicatesList(this List<string> details)
        {
            // Each name is paired with its counterpart: a "fin_" name loses the prefix and any
            // other name gains it. Example: ["tel_number", "fin_email"] adds "fin_tel_number" and
            // "email", giving four names; when both forms were already present, Distinct drops the
            // repeats.
            return details.Concat(details.Select(o => o.StartsWith(FinPrefix) ? o.Substring(FinPrefix.Length) : FinPrefix + o)).Distinct().ToList();
        }

        /// <summary>
        /// The pay id of the payment the service belongs to: its parent's when it has one.
        /// </summary>
        public static long GetServiceMainPayId(this IClientService service)
        {
            // A ParentPayId of zero means no parent: ParentPayId 0 with PayId 42 gives 42, while
            // ParentPayId 7 gives 7.
            return service.ParentPayId != 0 ? service.ParentPayId : service.PayId;
        }

        // Методы расширения для любых списков
        public static bool HasVariable<T>(this IEnumerable<T> items, string name) where T : Variable
        {
            // Unlike the ValueFor family, names here match ignoring case, so "Amount" finds
            // "amount"; the variable type is not checked.
            return items != null && items.FirstOrDefault(o => string.Equals(o.Name, name, StringComparison.InvariantCultureIgnoreCase)) != null;
        }

        /// <summary>
        /// Returns null both when nothing matches and when the value is not a T; only the first
        /// variable matching the name and, if given, the type is looked at.
        /// </summary>
        public static T ValueFor<T>(this IEnumerable<Variable> items, string name, VariableType? variableType = null) where T : class
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            return variable?.Value as T;
        }

        /// <summary>
        /// The variable's value as text, or null when there is no such variable.
        /// </summary>
        public static string ValueFor(this IEnumerable<Variable> items, string name)
        {
            // No type filter; the value is turned into text with ToString, so a stored 5 comes
            // back as "5", and a variable holding null gives null.
            return items?.FirstOrDefault(x => x.Name == name)?.Value?.ToString();
        }

        public static T PopValueFor<T>(this IList<Variable> items, string name, VariableType? variableType = null) where T : class
        {
            // The matched variable is removed from the list even when its value is not a T, in
            // which case null is returned and the value is gone.
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            var res = variable?.Value;
            if (variable != null)
            {
                items.Remove(variable);
            }

            return res as T;
        }

        public static bool ValueFor<T>(this IEnumerable<Variable> items, string name, out T value, VariableType? variableType = null) where T : class
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));

            value = variable?.Value as T;
            // A variable that is present but holds null, or a value of another type, gives false
            // with value set to null.
            return value != null;
        }

        // Методы расширения для словаря переменных контракта 
        public static T? Value<T>(this IEnumerable<Variable> items, string name, VariableType? variableType = null) where T : struct
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));

            // No conversion happens: a stored int asked for as long fails the is test and gives
            // null.
            if (variable?.Value is T)
            {
                return (T) variable?.Value;
            }
            return null;
        }

        public static T? PopValue<T>(this IList<Variable> items, string name, VariableType? variableType = null) where T : struct
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            // The variable is removed before the type test, so a mismatched value leaves the list
            // and null is returned.
            if (variable != null)
            {
                items?.Remove(variable);
            }
            if (variable?.Value is T)
            {
                return (T)variable?.Value;
            }
            return null;
        }

        public static T ValueForOrDefault<T>(this IEnumerable<Variable> items, string name, T defValue = null, VariableType? variableType = null) where T : class
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));

            // defValue is returned when the variable is missing, holds null, or holds something
            // that is not a T.
            return variable?.Value as T ?? defValue;
        }


        public static bool ValueForOrDefault<T>(this IEnumerable<Variable> items, string name, out T value, T defValue = null, VariableType? variableType = null) where T : class
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            value = variable?.Value as T ?? defValue;
         
            // The result says whether a real T was found, so it is false whenever value holds
            // defValue.
            return variable?.Value is T;
        }

        public static T? ValueOrDefault<T>(this IEnumerable<Variable> items, string name, T defValue = default(T), VariableType? variableType = null) where T : struct
        {
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));

            if (variable?.Value is T)
            {
                return (T)variable?.Value;
            }
            return null;
        }


        public static void SetValue(this IList<Variable> items, string name, object value, VariableType? variableType = null)
        {
            lock (_locker)
            {
                // Matched by name only, ignoring variableType, so an existing variable of another
                // type is overwritten in place.
                var variable = items?.FirstOrDefault(x => x.Name == name);
                // With no type given, the stored type becomes default(VariableType), replacing
                // whatever type the variable had.
                var varType = variableType.GetValueOrDefault();

                if (variable != null)
                {
                    variable.Value = value;
                    variable.VarType = varType;
                }
                else
                {
                    items.Add(new Variable(name, value, varType));
                }
            }
        }

        public static void MoveToReserv(this IList<Variable> items, string name, VariableType? variableType = null)
        {
            lock (_locker)
            {
                var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
                if (variable != null)
                {
                    // The reserve copy is written with the default type, which is the type
                    // ReservValueFor filters on when reading it back; an earlier reserve under the
                    // same name is overwritten.
                    SetValue(items, name + PostFix, variable.Value, default(VariableType));
                    items?.Remove(variable);
                }
            }
        }

        public static T ReservValueFor<T>(this IEnumerable<Variable> items, string name) where T : class
        {
            // Passing default(VariableType) gives a non-null filter, so only reserve copies stored
            // with the default type are found.
            return ValueFor<T>(items, name + PostFix, default(VariableType));
        }

        public static bool HasReservVariable<T>(this IEnumerable<T> items, string name) where T : Variable
        {
            // The name is matched ignoring case, through HasVariable.
            return HasVariable(items, name + PostFix);
        }

        public static void RemoveReservVariable(this IList<Variable> items, string name, VariableType? variableType = null)
        {
            RemoveVariable(items, name + PostFix, variableType);
        }

        public static void RemoveVariable(this IList<Variable> items, string name, VariableType? variableType = null)
        {
            // Only the first match is removed; further variables with the same name and type stay
            // in the list.
            var variable = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType));
            if (variable != null)
            {
                items?.Remove(variable);
            }
        }

        public static void RemoveVariables(this IList<Variable> items, IEnumerable<string> names, VariableType? variableType = null)
        {
            // Every match is removed; ToList takes a snapshot first, because removing from a List
            // while the Where query enumerates it would throw InvalidOperationException.
            foreach (var variable in items.Where(x => names.Contains(x.Name) && (variableType == null || x.VarType == variableType)).ToList())
            {
                items.Remove(variable);
            }
        }

       

        public static bool TryGetVariable<T>(this IList<Variable> items, string name, out T value, VariableType? variableType = null) where T : class
        {
            // False both when the variable is missing and when its value is not a T; the list is
            // left unchanged.
            value = ValueFor<T>(items, name, variableType);
            return value != null;
        }

        public static bool TryPopVariable<T>(this IList<Variable> items, string name, out T value, VariableType? variableType = null) where T : class
        {
            // On a type mismatch the variable is still removed from the list and false is
            // returned.
            value = PopValueFor<T>(items, name, variableType);
            return value != null;
        }

        public static bool TryGetValue<T>(this IEnumerable<Variable> items, string name, out T value, VariableType? variableType = null) where T : struct
        {
            // On failure value stays at default(T), e.g. 0 for int, and only the false result
            // tells it apart from a stored zero.
            value = default(T);

            var val = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType))?.Value;
            if (val is T)
            {
                var v = (T)val;
                value = v;
                return true;
            }
            return false;
        }

        public static bool TryGetValue<T>(this IServiceVariableProxy variableProxy, string name, out T value, VariableType? variableType = null) where T : struct
        {
            // A null proxy passes a null list on, which gives false.
            return TryGetValue(variableProxy?.Variables, name, out value, variableType);
        }

        public static bool TryGetValue<T>(this IEnumerable<Variable> items, string name, out T? value, VariableType? variableType = null) where T : struct
        {
            // On failure value is null rather than default(T).
            value = null;

            var val = items?.FirstOrDefault(x => x.Name == name && (variableType == null || x.VarType == variableType))?.Value;
            if (val is T)
            {
                var v = (T)val;
                value = v;
                return true;
            }
            return false;
        }

        public static void SetValue(this IClientService item, string name, object value, VariableType? variableType = null)
        {
            // A null service is ignored; any other service must implement
            // IClientServiceConvertible, or the cast throws InvalidCastException.
            if (item != null) ((IClientServiceConvertible)item).Variables.SetValue(name, value, variableType);
        }

        public static bool ValueFor<T>(this IClientService item, string name, out T value, VariableType? variableType = null) where T : class
        {
            // value is cleared first so that a null service returns false with value null.
            value = null;
            if (item == null) return false;
            return ((IClientServiceConvertible)item).Variables.ValueFor(name, out value, variableType);
        }

        public static T ValueForOrDefault<T>(this IClientService item, string name, T defValue = null, VariableType? variableType = null) where T : class
        {
            var res = item != null ? ((IClientServiceConvertible)item).Variables.ValueForOrDefault(name, defValue, variableType) : null;
            // A null service, a missing variable or a value of another type all end in defValue.
            if (res == null) res = defValue;
            return res;
        }

    }
}
