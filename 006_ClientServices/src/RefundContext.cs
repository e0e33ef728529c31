using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Garvifen.BusinessObjects.Payments;
using Interfaces.ClientService;

namespace ClientServices
{
    /// <summary>
    /// State of one payment refund: the payment, the client's phone, the confirmation code and
    /// the payments refunded. Cleared with the client service context.
    /// </summary>
    internal class RefundContext : IRefundContext
    {
        /// <summary>
        /// How many confirmation codes one refund may ask the server for.
        /// </summary>
        public const byte MaxGenWelvitoAttempts = 3;

        private long _payId;
        private string _phoneNumber;
        private string _welvitoCode;
        private byte _genWelvitoAttempts;
        private List<Payment> _refundedPayments = new List<Payment>();

        public event PropertyChangedEventHandler PropertyChanged;

        public long PayId { get => _payId; set => Set(ref _payId, value); }

        public string PhoneNumber { get => _phoneNumber; set => Set(ref _phoneNumber, value); }

        public string WelvitoCode { get => _welvitoCode; set => Set(ref _welvitoCode, value); }

        public byte GenWelvitoAttempts { get => _genWelvitoAttempts; set => Set(ref _genWelvitoAttempts, value); }

        public List<Payment> RefundedPayments { get => _refundedPayments; set => Set(ref _refundedPayments, value); }

        /// <summary>
        /// Counts one code generation; false once the limit is used up.
        /// </summary>
        public bool CanGenerateWelvito()
        {
            if (GenWelvitoAttempts >= MaxGenWelvitoAttempts)
                return false;

            GenWelvitoAttempts++;
            return true;
        }

        public void Clear()
        {
            PayId = 0;
            PhoneNumber = null;
            WelvitoCode = null;
            GenWelvitoAttempts = 0;
            RefundedPayments = new List<Payment>();
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
