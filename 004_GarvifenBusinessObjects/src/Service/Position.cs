/*
 * Bit flags for a service's placement and visibility; they combine, so Top | Filter is 17.
 */
using System;

namespace Garvifen.BusinessObjects.Service
{
    /// <summary>
    /// Флаги расположения и видимости услуги (поле position).
    /// </summary>
    [Flags]
    public enum Position
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        invisible = 4,
        /// <summary>
        /// Same bit (4) as invisible; either name tests it.
        /// </summary>
        Invisible = invisible,
        hidden = 8,
        Filter = 16,
        OnMainSearch = 32,
        hideServIfLastUsedButtonLevel = 64,
        Dynamic = 128,
        NotPrinted = 256,
        VisibleInList = 512
    }
}
