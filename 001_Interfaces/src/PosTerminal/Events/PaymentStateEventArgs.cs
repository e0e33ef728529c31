/*
 * Event data carrying the PosOperationStatus of a terminal payment, fixed at construction.
 */
using Interfaces.PosTerminal.Enums;
using System;

namespace Interfaces.PosTerminal.Events
{
    public class PaymentStateEventArgs : EventArgs
    {
        public PaymentStateEventArgs(PosOperationStatus operationStatus)
        {
            OperationStatus = operationStatus;
        }

        public PosOperationStatus OperationStatus { get; }
    }
}
