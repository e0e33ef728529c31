using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.CombinatedCreditCard
{
    /// <summary>
    /// Маркер переходу на сторінку введення даних сервісу з комбінованої сторінки
    /// (картки, IBAN чи телефона отримувача).
    /// </summary>
    public static class CombinedPageAutoNext
    {
        #region Поля

        /// <summary>
        /// Назва системної змінної маркера переходу на сторінку введення даних сервісу
        /// з комбінованої сторінки.
        /// </summary>
        public const string VariableName = "CombinedPageAutoNext";

        #endregion

        #region Методи

        /// <summary>
        /// Шукає маркер і, якщо знаходить, видаляє його.
        /// </summary>
        /// <returns><c>true</c>, якщо маркер був і його видалено.</returns>
        public static bool Consume()
        {
            var globals = Context.ModuleContext.ClientServiceManager.GlobalVariables;
            // If the marker is absent, the global variables are left untouched.
            if (!globals.HasVariable(VariableName))
            {
                return false;
            }

            // Removing the marker makes it one-shot: a second Consume returns false until
            // OpenService sets it again.
            globals.RemoveVariable(VariableName);
            return true;
        }

        #endregion
    }
}
