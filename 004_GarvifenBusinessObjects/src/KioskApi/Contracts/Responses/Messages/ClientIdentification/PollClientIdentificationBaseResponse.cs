using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.ClientIdentification
{
    using Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages;

    /// <summary>
    /// Ответ опроса платежки о подтверждении идентификации клиента.
    /// </summary>
    public class PollClientIdentificationBaseResponse : IBasePollPushResponce, IBaseMessageResponse
    {
        /// <summary>
        /// Variables starts as an empty list with a private setter, so callers add items rather
        /// than replace it. The members mirror BasePushResponse without inheriting from it, so a
        /// change to one must be repeated in the other.
        /// </summary>
        public PollClientIdentificationBaseResponse()
        {
            Variables = new List<Variable>();
        }

        /// <summary>
        /// Нужно остановить опрос
        /// </summary>
        public bool NeedEndPoll { get; set; }

        /// <summary>
        /// Клиент подтвердил данные, разрешить переход на следующую ступень.
        /// </summary>
        public bool ClientConfirmed { get; set; }

        /// <summary>
        /// ID для дальнейшей идентификации
        /// </summary>
        public long ClientCnsId { get; set; }

        /// <summary>
        /// Необходимо выбрать другой способ идентификации пользователя
        /// </summary>
        public bool NeedSelectOtherMethod { get; set; }

        /// <summary>
        /// Список переменных для пуша
        /// </summary>
        public List<Variable> Variables { get; private set; }
    }
}
