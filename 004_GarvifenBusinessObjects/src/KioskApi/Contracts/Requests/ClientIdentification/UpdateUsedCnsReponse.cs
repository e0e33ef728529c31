namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification
{
    /// <summary>
    /// Ответ запроса обновления кода подтверждения после использования.
    /// </summary>
    public class UpdateUsedCnsReponse
    {
        #region Properties

        /// <summary>
        /// Результат обновления.
        /// </summary>
        public bool Result { get; set; }

        #endregion
    }
}
