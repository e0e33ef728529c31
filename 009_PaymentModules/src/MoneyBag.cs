using System;

namespace PaymentModules
{
    /// <summary>
    /// The bag an encashment's money leaves the terminal in.
    /// </summary>
    public class MoneyBag
    {
        public string Number { get; set; }

        public DateTime CreatedAt { get; set; }
    }
}
