using System.Collections.Generic;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Messages
{
    /// <summary>
    /// Ответ опроса push-подтверждения клиента.
    /// </summary>
    public interface IBasePollPushResponce
    {
        bool NeedEndPoll { get; set; }

        bool ClientConfirmed { get; set; }

        long ClientCnsId { get; set; }

        bool NeedSelectOtherMethod { get; set; }

        /// <summary>
        /// Has no setter, so callers change the list's contents and cannot replace the list.
        /// </summary>
        List<Variable> Variables { get; }
    }
}
