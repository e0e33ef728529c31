/*
 * Holds a single date, LastTODate, for the kiosk.
 */
using System;

namespace Garvifen.BusinessObjects.KioskApi.Contracts.Responses.Update
{
    public class KioskToInfo
    {
        public DateTime LastTODate { get; set; }
    }
}
