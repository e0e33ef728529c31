using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages.Base
{
    /// <summary>
    /// Возвращем пустой ответ
    /// </summary>
    public class BasePushResponse : IBasePollPushResponce, IBaseMessageResponse
    {
        /// <summary>
        /// Variables starts as an empty list, and its private setter means callers add items
        /// instead of assigning a new list. The bank responses deriving from this class add
        /// nothing, so this is their whole shape.
        /// </summary>
        public BasePushResponse()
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
