/*
 * Extension methods that sort a VariableType by checking it against fixed sets. ValidateAndPayment
 * counts as both a payment parameter and a property, but the account-number check accepts only
 * ValidateOnly and UserInput.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects
{
    public static class VariableTypeConsts
    {
        // Входит ли тип переменной в тип который добавляется к сумме платежа 
        static HashSet<VariableType> _paymentParamTypes = new HashSet<VariableType>
        {
            VariableType.PaymentParam,
            VariableType.ValidateAndPayment
        };
        
        public static bool IsIsPaymentParam(this VariableType type)
        {
            return _paymentParamTypes.Contains(type);
        }

        static HashSet<VariableType> _propertyTypes = new HashSet<VariableType>
        {
            VariableType.ValidateOnly,
            VariableType.UserInput,
            VariableType.ValidateAndPayment
        };

        /// <summary>
        /// For example, UserInput returns true here but false from IsIsPaymentParam.
        /// </summary>
        public static bool IsProperty(this VariableType type)
        {
            return _propertyTypes.Contains(type);
        }

        static HashSet<VariableType> _accNumPropertyTypes = new HashSet<VariableType>
        {
            VariableType.ValidateOnly,
            VariableType.UserInput,
        };

        /// <summary>
        /// Uses the IsProperty set without ValidateAndPayment, so ValidateAndPayment returns false
        /// here.
        /// </summary>
        public static bool IsAccNumProperty(this VariableType type)
        {
            return _accNumPropertyTypes.Contains(type);
        }
             
    }
}
