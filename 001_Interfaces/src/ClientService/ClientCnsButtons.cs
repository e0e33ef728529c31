/*
 * Holds a settable list of CnsButton items for one client.
 */
using Garvifen.BusinessObjects.ClientCns;
using System.Collections.Generic;

namespace Interfaces.ClientService
{
    public class ClientCnsButtons
    {

        public List<CnsButton> Buttons { get; set; }
    }
}
