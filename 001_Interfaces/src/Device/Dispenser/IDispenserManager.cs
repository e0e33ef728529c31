using System;

namespace Interfaces.Device.Dispenser
{
    /// <summary>
    /// Dispenser of goods (cards...) handed out after a payment.
    /// </summary>
    public interface IDispenserManager : IDisposable
    {
        bool Filled { get; }

        /// <summary>
        /// The current service hands out an item, so Release must follow the payment.
        /// </summary>
        bool ReleaseRequired { get; }

        bool ReadCardBarcodeRequired { get; }

        bool Release();

        void Retain();

        bool ReadCardBarcode();
    }
}
