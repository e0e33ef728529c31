using System;
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.Kiosk
{
    /// <summary>
    /// Группа терминалов.
    /// </summary>
    [Serializable]
    [DataContract(Name = "KioskGroup", Namespace = "")]
    public class KioskGroup
    {
    }
}
