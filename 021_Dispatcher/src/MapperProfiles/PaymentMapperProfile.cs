using AutoMapper;
using Interfaces.ClientService;
using Garvifen.BusinessObjects.Payments;

namespace Dispatcher.MapperProfiles
{
    /// <summary>
    /// Turns a finished service session into a Payment record. Fields such as close time, bills,
    /// signature and receipt are filled in later, so they are ignored here instead of copied.
    /// </summary>
    public class PaymentMapperProfile : Profile
    {
        public PaymentMapperProfile()
        {
            // Ignored members keep the value the destination already has, which for a new Payment
            // is the type default. Unlisted members fall back to AutoMapper's same-name matching.
            // When the configuration is validated, a new Payment property with no source of the
            // same name must be listed here as mapped or ignored. The phone, NFC card and WELVITO
            // values are read from session Properties by key. A missing key yields null instead of
            // a lookup exception, so a session without that input still maps.
            CreateMap<IClientService, Payment>()
                .ForMember(d => d.DealerCommAmount, opt => opt.Ignore())
                .ForMember(d => d.PayMethodID, opt => opt.MapFrom(s => s.PaymentMethod))
                .ForMember(d => d.CashAmount, opt => opt.MapFrom(s => s.TotalCashSum))
                .ForMember(d => d.CommAmount, opt => opt.MapFrom(s => s.TotalCommSum))
                .ForMember(d => d.PayAmount, opt => opt.MapFrom(s => s.TotalPaySum))
                .ForMember(d => d.TimeOpened, opt => opt.MapFrom(s => s.PayOpenTime))
                .ForMember(d => d.TimeClosed, opt => opt.Ignore())
                .ForMember(d => d.Bills, opt => opt.Ignore())
                .ForMember(d => d.Cassette, opt => opt.Ignore())
                .ForMember(d => d.ParentPayID, opt => opt.Ignore())
                .ForMember(d => d.Sign, opt => opt.Ignore())
                .ForMember(d => d.SignCertSn, opt => opt.Ignore())
                .ForMember(d => d.KioskIdAdd, opt => opt.Ignore())
                .ForMember(d => d.Params, opt => opt.Ignore())
                .ForMember(d => d.NcpId, opt => opt.Ignore())
                .ForMember(d => d.CommId, opt => opt.Ignore())
                .ForMember(d => d.KioskId, opt => opt.Ignore())
                .ForMember(d => d.ExtNcpId, opt => opt.Ignore())
                .ForMember(d => d.ExtNcpDate, opt => opt.Ignore())
                .ForMember(d => d.Receipt, opt => opt.Ignore())
                .ForMember(d => d.IsDuplicateReceipt, opt => opt.Ignore())
                .ForMember(d => d.ReceiptPrintingAllowed, opt => opt.Ignore())
                .ForMember(d => d.PaymentSystemId, opt => opt.Ignore())

                .ForMember(d => d.ServiceNane, opt => opt.Ignore())
                .ForMember(d => d.FinTelNumber, opt => opt.MapFrom(s => s.Properties.ContainsKey("fin_tel_number") ? s.Properties["fin_tel_number"] : null))
                .ForMember(d => d.NFCCardNumber, opt => opt.MapFrom(s => s.Properties.ContainsKey("nfc_card_value") ?s.Properties["nfc_card_value"] : null))
                .ForMember(d => d.WelvitoCode, opt => opt.MapFrom(s => s.Properties.ContainsKey("welvito_code_ft") ? s.Properties["welvito_code_ft"] : null))
                .ForMember(d => d.ConfirmDate, opt => opt.Ignore())
                .ForMember(d => d.WelvitoGenerateDate, opt => opt.Ignore())
                .ForMember(d => d.ConfirmMethod, opt => opt.Ignore())
                .ForMember(d => d.PaymentBatchId, opt => opt.MapFrom(s => s.PaymentBatchId))
                .ForMember(d => d.PaymentBatchDataId, opt => opt.MapFrom(s => s.PaymentBatchDataId))
                .ForMember(d => d.IsPaidBefore, opt => opt.MapFrom(s => s.IsPaidBefore))
                .ForMember(d => d.NeedEnterEmail, opt => opt.Ignore())
                .ForMember(d => d.AllowEditSum, opt => opt.Ignore())
                .ForMember(d => d.LastPayId, opt => opt.MapFrom(s => s.LastPayId))
                .ForMember(d => d.IsFraud, opt => opt.Ignore())
                .ForMember(d => d.PaySource, opt => opt.Ignore())
                .ForMember(d => d.PayMethodTypeId, opt => opt.Ignore())
                .ForMember(d => d.AllowRefund, opt => opt.Ignore())
                .ForMember(d => d.ConfirmSourcePhoneNumber, opt => opt.Ignore())
                .ForMember(d => d.ConfirmSourcePhoneType, opt => opt.Ignore())
                .ForMember(d => d.SignType, opt => opt.Ignore())
                .ForMember(d => d.Id, opt => opt.Ignore());
        }
    }
}
