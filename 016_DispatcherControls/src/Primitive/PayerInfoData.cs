/*
 * Wraps one PayerInfo for display; PayerInfoDisplayer sets IsLast on its final row.
 */
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Controls.Primitive
{
	public class PayerInfoData
	{
		public PayerInfo PayerInfo { get; set; }
		public bool IsLast { get; set; }
	}
}
