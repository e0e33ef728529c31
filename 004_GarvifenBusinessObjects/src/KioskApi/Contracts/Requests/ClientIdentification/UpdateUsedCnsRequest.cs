namespace Garvifen.BusinessObjects.KioskApi.Contracts.Requests.ClientIdentification
{
    /// <summary>
    /// Запрос обновления кода подтверждения после использования.
    /// </summary>
    public class UpdateUsedCnsRequest
    {
        #region Constructure

        /// <summary>
        /// Создание класса.
        /// </summary>
        public UpdateUsedCnsRequest()
        {
        }

        /// <summary>
        /// Создание класса.
        /// </summary>
        /// <param name="cnsId">Id подтверждения.</param>
        public UpdateUsedCnsRequest(long cnsId)
            : this()
        {
            // This constructor chains to the parameterless one, so any setup added there runs
            // first. The parameterless constructor stays for serializers that need one.
            CnsId = cnsId;
        }

        /// <summary>
        /// Создание класса.
        /// </summary>
        /// <param name="cnsId">Id подтверждения.</param>
        /// <param name="codeSender">Код подтверждения, был отправлен в СМС или при звонке пользовалелю.</param>
        public UpdateUsedCnsRequest(long cnsId, CodeSender codeSender)
            : this(cnsId)
        {
            // This chains through the cnsId constructor, so CnsId is already set when CodeSender
            // is assigned.
            CodeSender = codeSender;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Id подтверждения.
        /// </summary>
        public long CnsId { get; set; }

        /// <summary>
        /// Код подтверждения, был отправлен в СМС или при звонке пользовалелю.
        /// </summary>
        public CodeSender CodeSender { get; set; }

        #endregion
    }
}
