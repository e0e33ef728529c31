/*
 * Groups numeric identifiers, held either as int constants or as digit strings, under readable
 * names; some ids are paired with a literal text in a constant of the same name plus Default.
 * Being const, every value is copied into calling code at compile time, so changing one means
 * rebuilding each assembly that uses it. Values are neither unique nor in numeric order: FullName
 * and Fio both hold 1913, and AccNumberParam 1666 and NRah "1666" carry the same digits in two
 * types.
 */
namespace Garvifen.BusinessObjects
{
    //Класс сообщений, параметр result_code
    public static class Uids
    {
        /// <summary>
        /// Account and authentication results are not in declaration order by value: NotFound 1905
        /// and BadRequestData 1906 fall between BadAuthenticationData 1904 and AuthenticationFailed
        /// 1907.
        /// </summary>
        public const int UserAlreadyExists = 1900;
        public const int UserNotExists = 1901;
        public const int WrongPassword = 1902;
        public const int WrongSmsCode = 1903;
        public const int BadAuthenticationData = 1904;
        public const int AuthenticationFailed = 1907;
        public const int NotFound = 1905;
        public const int BadRequestData = 1906;
        public const int ServiceTemporaryUnavailable = 1912;
        public const int OperationSucceed = 1709;
        public const int PaymentOperationFailed = 2008;
        public const int SmsPaymentNotificationSent = 2074;
        public const int EmailPaymentNotificationSent = 1818;
        public const int NfcConnectionError = 2076;
        public const int NfcReadError = 2077;
        public const int CassetteIsFull = 2080;
        public const int TechnicalBreakMessage = 2085;       
        public const int OpenFullChangeDialogMessage = 2365;

        public const int WelvitoCode = 1746;
        
        /// <summary>
        /// From here most data fields come as a base id plus Header and/or Detailed variants with
        /// their own unrelated numbers, e.g. Clinic 2086, ClinicHeader 2106, ClinicDetailed 2107;
        /// use the matching constant rather than an offset from the base id.
        /// </summary>
        public const int FirstName = 809;
        public const int FirstNameDetailed = 2102;

        public const int LastName = 607;
        public const int LastNameDetailed = 2103;

        public const int FullName = 1913;
        public const int FullNameHeader = 2104;
        public const int FullNameDetailed = 2105;

        public const int Clinic = 2086;
        public const int ClinicHeader = 2106;
        public const int ClinicDetailed = 2107;

        public const int Doctor = 2087;
        public const int DoctorHeader = 2108;
        public const int DoctorDetailed = 2109;

        /// <summary>
        /// Doctor name parts are declared last, first, middle but numbered 2127, 2131, 2129, so the
        /// ids do not follow the declared order.
        /// </summary>
        public const int DoctorLastName = 2127;
        public const int DoctorLastNameDetailed = 2128;

        public const int DoctorFirstName = 2131;
        public const int DoctorFirstNameDetailed = 2132;

        public const int DoctorMiddleName = 2129;
        public const int DoctorMiddleNameDetailed = 2130;

        public const int Specialization = 2088;
        public const int SpecializationHeader = 2110;
        public const int SpecializationDetailed = 2111;

        public const int AssignmentDate = 2089;
        public const int AssignmentDateDetailed = 2112;

        public const int PhoneNumber = 2090;
        public const int PhoneNumberDetailed = 2113;

        public const int Patient = 2091;
        public const int PatientHeader = 2114;
        public const int PatientDetailed = 2115;

        public const int MiddleName = 2096;
        public const int MiddleNameDetailed = 2116;

        public const int BirthDate = 2092;
        public const int BirthDateDetailed = 2117;

        public const int Gender = 2093;
        public const int GenderHeader = 2118;
        public const int GenderDetailed = 2119;

        public const int Reason = 2094;
        public const int ReasonDetailed = 2120;

        public const int Slot = 2095;
        public const int SlotHeader = 2121;
        public const int SlotDetailed = 2122;

        public const int WaitPosInProgress = 2123;

        public const int WaitPosWaitСancelingOperation = 2588;
        public const int CheckSumPin = 2190; 
        public const int AccountNumPin = 2189;

        /// <summary>
        /// EmitentSetService keeps the base, Detailed and Header variants on consecutive ids
        /// 2160–2162, in that order.
        /// </summary>
        public const int EmitentSetService = 2160;
        public const int EmitentSetServiceDetailed = 2161;
        public const int EmitentSetServiceHeader = 2162;

        public const int Account = 770;

        /// <summary>
        /// Fio repeats FullName's value 1913, so a switch over these ids cannot use both as case
        /// labels: the compiler rejects duplicate case values.
        /// </summary>
        public const int Fio = 1913;

        public const int DoctorFio = 2027;

        /// <summary>
        /// Verification errors: InvalidPhoneNumber 2139, MissingPhoneNumberVerification 2140 and
        /// InvalidVerificationType 2141 are consecutive, while VerificationNotAllowed and
        /// VerificationLimitsExceeded lie elsewhere.
        /// </summary>
        public const int VerificationNotAllowed = 2150;
        public const int InvalidPhoneNumber = 2139;
        public const int MissingPhoneNumberVerification = 2140;
        public const int InvalidVerificationType = 2141;
        public const int QrDescription = 2157;
        public const int VerificationLimitsExceeded = 2191;

        public const int SearchService = 2188;
        
        public const int ChooseQuantity = 2184;
        
        public const int LoadingData = 1512; 
        
        public const int PleaseWait = 2260;
        /// <summary>
        /// From here many ids are string constants holding digits; code needing the number must
        /// parse them, e.g. int.Parse(ChooseFinesSearchType) gives 2165, and they cannot be
        /// compared directly with the int constants.
        /// </summary>
        public const string ChooseFinesSearchType = "2165";
        public const string ByDriverLicense = "2166";
        public const string SearchByItn = "2167";
        public const string SearchByPassport = "2168";
        public const string SearchByResolution = "2169";
        public const string SearchByTechnicalPassport = "2194";

        /// <summary>
        /// Keys for the fine search inputs; the two series keys, "2195" and "2196", are numbered
        /// apart from the rest of the group ("2172"–"2183").
        /// </summary>
        public const string DriverLicenseSeriesKey = "2195";
        public const string DriverLicenseNumberKey = "2172";
        public const string DriverLicenseDateKey = "2175";
        public const string TechPassportSeriesKey = "2196";
        public const string TechPassportNumberKey = "2178";
        public const string CarNumberKey = "2179";
        public const string ITNKey = "2181";
        public const string ResolutionSeriesKey = "2182";
        public const string ResolutionNumberKey = "2183";
        public const string PassportIdKey = "2180";

        public const string ChooseFines = "2193";
        public const string MoreInfo = "260";
        public const string CarNumber = "2097";
        public const string ChooseAccount = "2722";
        public const string EnterDate = "2201";
        public const string EnterTime = "2202";

        public const string ChooseParking = "2203";

        /// <summary>
        /// Parking template ids: the base template is "2204", while its zone, place and period-type
        /// variants run "2228"–"2230".
        /// </summary>
        public const string ChooseParkingTemplate          = "2204";
        public const string ChooseParkingTemplateZone      = "2228";
        public const string ChooseParkingTemplatePlace     = "2229";
        public const string ChooseParkingTemplatePeriodType = "2230";

        public const string Name = "1533";
        public const string ZonesDesc = "2208";
        public const string PeriodDesc = "2209";
        public const string ValidityTypeDesc = "2210";
        public const string CostDesc = "2211";
        public const string TimeInMinutes = "1461";
        public const string ChooseCurrentOrElse = "2226";
        public const string ChooseParkingTimeVariant = "2233";

        /// <summary>
        /// HoursCountLiveVal "2234" and DateLiveVal "2235" are consecutive, while HoursCount itself
        /// is "2098".
        /// </summary>
        public const string HoursCount = "2098";
        public const string HoursCountLiveVal = "2234";
        public const string DateLiveVal = "2235";

        public const string PayersAddress = "2236";
        public const string AccNumber = "2237";
        public const string AccNumberDetailed = "2238";

        /// <summary>
        /// NRah holds the same digits as the int AccNumberParam further down, so int.Parse(NRah) ==
        /// AccNumberParam is true.
        /// </summary>
        public const string NRah = "1666";
        public const string Email = "762";

        public const string Code = "1959"; // UDIS key

        /// <summary>
        /// Three phone-number ids, 2164, 1937 and 2163; PhoneNumber1937 carries its value in its
        /// name and is a different id from PhoneNumber 2090.
        /// </summary>
        public const int EnterLastCallingTel = 2164;
        public const int PhoneNumber1937 = 1937;
        public const int PhoneNumberForVerification = 2163;

        /// <summary>
        /// Fuel and gas station texts follow the base/Header/Detailed pattern as consecutive
        /// strings "2239"–"2243".
        /// </summary>
        public const string Fuel = "2239";
        public const string FuelHeader = "2240";
        public const string FuelDetailed = "2241";

        public const string GasStation = "2242";
        public const string GasStationDetailed = "2243";

        /// <summary>
        /// Coupon names start with an underscore because a C# identifier cannot begin with a digit;
        /// values do not follow size: 2 liters "2247", 10 liters "2250", 20 liters "2251".
        /// </summary>
        public const string _2LitersCoupons = "2247";
        public const string QuantityFuelDetailed = "2248";
        public const string FuelAction = "2249";
        public const string _10LitersCoupons = "2250";
        public const string _20LitersCoupons = "2251";
        public const string FuelPlaceHolder = "2254";
        public const string FuelActionDetailed = "2256";
        public const string ListCoupons = "2257";

        public const int SendCodeOnPhone0 = 2322;

        //Adress

        public const string PopulatedPlace = "1503";
        /// <summary>
        /// Address field ids run consecutively from Recipient "2295" to Block "2300", with
        /// PopulatedPlace "1503" and Region "2312" outside that run.
        /// </summary>
        public const string Recipient = "2295";
        public const string StreetNumber = "2296";
        public const string HouseNumber = "2297";
        public const string ApartmentNumber = "2298";
        public const string Corpus = "2299";
        public const string Block = "2300";
        public const string Region = "2312";

        /// <summary>
        /// Organization and AccountNum are strings, while IncorrectIBAN and Denomination right
        /// after them are ints.
        /// </summary>
        public const string Organization = "2383";
        public const string AccountNum = "1251";
        public const int IncorrectIBAN = 2411;
        public const int Denomination = 2231; 

        //новые реквизиты, оплата POS, облако
        public const int DisplayDataOverride = 2393;
        /// <summary>
        /// With DisplayDataOverride these requisite ids are consecutive, 2393 through 2398.
        /// </summary>
        public const int DestBankMfo = 2394;
        public const int DestBankName = 2395;
        public const int DestAccountNumber = 2396;
        public const int DisplayDataKey = 2397;
        public const int FamilnyjMessage = 2398;

        public const int Iban = 2364;
        public const int SenderPhone = 2362;
        public const int ReceiverPhone = 2363;
        public const int CardNumber = 779;
        /// <summary>
        /// BankName 10106 is the only five-digit value in the class.
        /// </summary>
        public const int BankName = 10106;
        public const int DateTo = 1314;
        public const int DateFrom = 1313;
        public const int AdditionalParameter1 = 1667;
        /// <summary>
        /// PayerName 1002 and DestName 1003 are followed by DestOkpo 1004, CreditMfo 1005,
        /// CreditAccountNumber 1006 and TranDest 1007, declared here in a different order.
        /// </summary>
        public const int PayerName = 1002;
        public const int DestName = 1003;
        public const int CreditAccountNumber = 1006;
        public const int RecipientInn = 1434;
        public const int RecipientName = 1433;
        public const int DestOkpo = 1004;
        public const int CreditMfo = 1005;
        public const int TranDest = 1007;
        public const int AccNumberParam = 1666;
        public const int TelNumber = 1419;

        /// <summary>
        /// UnpaidAmount, PayId and ServName are 2435, 2434 and 2436; this PayId is a constant id,
        /// distinct from the PayId properties of the payment interfaces.
        /// </summary>
        public const int UnpaidAmount = 2435;
        public const int PayId = 2434;
        public const int ServName = 2436;
        public const int EncashmentCheckMessage = 2440;
        public const int PaymentNotFound = 2449;
        public const int CustomerData = 2456;
        public const int TransferCode = 2488;
        public const int VelriTroTransfers = 2471;
        public const int WantToReturnTheTransfer = 2496;
        public const int TransferWillBeReturnedToTheSender = 2509;
        /// <summary>
        /// Bill acceptance messages 2553–2555 are consecutive.
        /// </summary>
        public const int IsNotPossibleToContinueAcceptingBanknotes = 2553;
        public const int BillJammedWaitCheck = 2554;
        public const int ContinueToDepositBills = 2555;
        public const int YouCanEnterAnotherCard = 2586;
        public const int AnErrorOccurredTryAgainLater = 2608;

        /// <summary>
        /// Call verification messages: ExpectACallWithin 2639, then 2644–2647 consecutive.
        /// </summary>
        public const int ExpectACallWithin = 2639;
        public const int IncorrectCodeEntered = 2644;
        public const int CheckAgainTheSMSCode = 2645;
        public const int DigitsenteredIncorrectly = 2646;
        public const int WeMadeAnotherCall = 2647;

        //Yandex
        public const int ServiceWithTheEnteredDetailsIsAvailable = 2652;
        public const int NewClient = 2187;

        //Withdraw PaymentOption
        public const int Pay = 2740;
        public const int MultipleServicesShowGreenHeader = 2601;
        public const int MultipleServicesShowSubHeader = 2602;

        /// <summary>
        /// Category limit texts: PaymentsCount 2679, then count and amount limit-exceeded messages
        /// at 2766 and 2767.
        /// </summary>
        public const int PaymentsCount = 2679;
        public const int CountCommonCategoryLimitExceeded = 2766;
        public const int AmountCommonCategoryLimitExceeded = 2767;

        /// <summary>
        /// Prompts and their detailed descriptions are three apart: EnterPersonalAccountNumber 2786
        /// with 2789, EICCode 2787 with 2790, EnterLastName 2788 with 2791.
        /// </summary>
        public const int EnterPersonalAccountNumber = 2786;
        public const int EnterPersonalAccountNumberDetailedDescription = 2789;
        public const int EICCode = 2787;
        public const int EICCodeDetailedDescription = 2790;
        public const int EnterLastName = 2788;
        public const int EnterLastNameDetailedDescription = 2791;
        /// <summary>
        /// These payout and verification messages are not in numeric order; their values range from
        /// 2520 to 2867.
        /// </summary>
        public const int SomethingWentWrongDuringTheCheck = 2520;
        public const int ItIsNotPossibleToIssueThisAmount = 2532;
        public const int ValidatorDoesNotSupportPayout = 2765;
        public const int ServiceDoesNotSupportPayout = 2833;
        public const int ShareMonoQuestionnaire = 2782;
        public const int MonoQuestionnairePushHeader = 2818;
        public const int PaymentIsNotAllowed = 2831;
        public const int UnknownError = 2827;
        public const int CashWithdrawalIsNotAvailable = 2828;
        public const int AvailableBanknoteDenominationsForIssuance = 2829;
        public const int OperationWasCanceledByBank = 2830;
        public const int POSTerminalIsNotAvailable = 2834;
        public const int CashWithdrawalsTemporarilyUnavailable = 2839;
        public const int NeedConfirmVerificationMessage = 2840;
        public const int VerificationDataDoesNotMatch = 2867;

        public const int IncorrectPayerInn = 2877;
        /// <summary>
        /// Caption and label of the payer INN keyboard (KeyboardExtension.ShowPayerInnKeyboard).
        /// Their text ids are not in this commit's data: 0 translates to no text until the real
        /// ids are set here.
        /// </summary>
        public const int InnLabelText = 0;
        public const int InputPayersInn = 0;
        /// <summary>
        /// IncorrectPayerInn 2877 and IncorrectDestOKPO 2878 are consecutive, with the two INN
        /// keyboard ids declared between them.
        /// </summary>
        public const int IncorrectDestOKPO = 2878;
        
        /// <summary>
        /// Paired with a literal text in the constant of the same name plus Default; the int id and
        /// the string are separate constants, so changing one leaves the other as it is.
        /// </summary>
        public const int StillWaitingForACodeFromTelegram         = 2888;
        public const string StillWaitingForACodeFromTelegramDefault = "Ще очікуєте код з Telegram?";
        
        /// <summary>
        /// OpenFtp pairs with OpenFtpDefault in the same way as the Telegram code message above.
        /// </summary>
        public const int OpenFtp = 0;
        public const string OpenFtpDefault = "Відкрити FTP";

        /// <summary>
        /// Document and verification service messages, consecutive from 2942 to 2945.
        /// </summary>
        public const int DiiaInternalPasspontNotFound = 2942;
        public const int FailedToReceiveDocuments = 2943;
        public const int VerificationUnavailablePleaseTryAgainLater = 2944;
        public const int YourLimitForTodayHasBeenReachedPleaseTryAgainLater = 2945;

        /// <summary>
        /// Return and code-entry errors run consecutively from 2962 to 2970, followed by the
        /// service choice prompts 2982 and 2983.
        /// </summary>
        public const int LimitVerificationCodeGenerationAttemptsHasBeenExceeded                  = 2962;
        public const int PaymentCancellationIsNotAllowed                                         = 2963;
        public const int RturnWasNotInitiated                                                    = 2964;
        public const int RturnHasAlreadyBeenConfirmed                                            = 2965;
        public const int NumberOfAttemptsToVerifyCodeHasBeenExceeded                             = 2966;
        public const int EnteredCodeIsIncorrect                                                  = 2967;
        public const int UnexpectedErrorPleaseTryAgainLater                                      = 2968;
        public const int EnteredPhoneNumberDoesNotMatchOneInTransaction                           = 2969;
        public const int NumberOfWELVITOCodeGenerationAttemptsHasBeenExceeded                        = 2970;
        public const int ChooseAService                                                          = 2982;
        public const int EnterTheServiceCode                                                     = 2983;
        public const int EncashmentIsNotPossible                                                 = 2991;
        public const int DateOfBirthRecipientGreenHeader                                         = 3060;
        /// <summary>
        /// The two encashment ids 2991 and 2992 are split by DateOfBirthRecipientGreenHeader 3060,
        /// so declaration order does not follow value.
        /// </summary>
        public const int EncashmentIsNotPossibleNoConnection                                     = 2992;
        public const int BillMoveError                                                           = 2993;
        public const int SelectShareDiiaDocType                                                  = 2995;
        public const string  SelectShareDiiaDocTypeDefault                                       = "Вкажіть тип документа для передачі через Дію";
        /// <summary>
        /// SelectIdCard 2997 and SelectExternalPass 2996 are declared in reverse numeric order.
        /// </summary>
        public const int SelectIdCard                                                            = 2997;
        public const int SelectExternalPass                                                      = 2996;
        public const int DocsNotFound                                                            = 2998;

        // CashDesk
        public const int EncashmentContinuationNotPossible                                       = 3014;
        /// <summary>
        /// Literal text paired with EncashmentContinuationNotPossible 3014 above.
        /// </summary>
        public const string EncashmentContinuationNotPossibleDefault                             = "Продовження неможливе";

        //UpdateSkin
        public const int CheckInternetCommection                                                 = 3026;
        public const int СurrentVersionOfSoftwareIsHigherThanUpdate                              = 3043;
        /// <summary>
        /// Composite format string with placeholders {0} and {1} and an embedded newline, so
        /// string.Format needs two arguments: string.Format(text, "2.0", "1.5") ends with "2.0 →
        /// 1.5?", while passing a single argument throws FormatException.
        /// </summary>
        public const string СurrentVersionOfSoftwareIsHigherThanUpdateDefault                    = "Версія на сервері нижча за поточну версію.\nПродовжити оновлення {0} → {1}?";

        /// <summary>
        /// Ids 3141–3143 with their Default texts match the Default, Silver and Gold members of the
        /// CityIdStatus enum by name; NotDefined has no entry here.
        /// </summary>
        public const int CityIdStatusDefault                                                     = 3141;
        public const string CityIdStatusDefaultDefault                                           = "Без верифікації";
        public const int CityIdStatusSilver                                                      = 3142;
        public const string CityIdStatusSilverDefault                                            = "Silver";
        public const int CityIdStatusGold                                                        = 3143;
        public const string CityIdStatusGoldDefault                                              = "Gold";
    }
}
