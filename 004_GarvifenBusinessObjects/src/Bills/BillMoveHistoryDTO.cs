using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Bills
{
    /// <summary>
    /// Bill moves between the payout module and the stacker, sent to the server in one go.
    /// </summary>
    public class BillMoveHistoryDTO
    {
        public List<BillMoveHistory> BillMoveHistory { get; set; }
    }
}
