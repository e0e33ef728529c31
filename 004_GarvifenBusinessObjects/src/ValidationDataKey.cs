using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvifen.BusinessObjects
{
    /// <summary>
    /// Names of the process variables exchanged between client, server and payment processes. The
    /// string values travel and get stored, so changing one breaks any peer that still uses the old
    /// text; renaming a constant changes nothing on the wire. Const values are copied into calling
    /// assemblies at compile time, so a changed string reaches another assembly only after that
    /// assembly is rebuilt. Several constants share one string, for example Iban and IBAN, and such
    /// pairs always name the same variable.
    /// </summary>
    public class ValidationDataKey
    {
        /// <summary>
        /// Посылается с клиента перед валидацией услуг
        /// </summary>
        public const string NovaPoshtaCheckNcRequest = "nova_poshta_check_nc_request";
        /// <summary>
        /// Strings must be copied exactly as written. This class mixes snake_case, camelCase and
        /// PascalCase names, for example clientName, orderId and NeedEnterAmount.
        /// </summary>
        public const string ClientName = "clientName";
        public const string GiocData = "gioc_xml";
        /// <summary>
        /// Определяет, необходимо ли выполнять валидацию на сервере нова пошты. Заполняется сервером. Считается НВ, если значение равно true
        /// </summary>
        public const string NovaPoshtaNeedCheck = "nova_poshta_need_check";
        /// <summary>
        /// Each use of this key raises a compiler warning through Obsolete, and the attribute text
        /// gives the condition for deleting it. The same applies to the three counter-value keys
        /// below.
        /// </summary>
        [Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
        public const string OldCounterValue = "old_counter_value";
        [Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
        public const string FamilnyjOldCounterValue = "familnyj_old_counter_value";
        [Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
        public const string NewCounterValue = "new_counter_value";
        [Obsolete("Delete after Dispatcher 3.3.4.30 and higher (08.07.2019)")]
        public const string FamilnyjNewCounterValue = "familnyj_new_counter_value";
        public const string CountersList = "counters_list";
        public const string Orders = "orders";
        /// <summary>
        /// The constant is named OrdersOld, but the variable it names is "products". Code that
        /// matches on the string must use that text.
        /// </summary>
        [Obsolete("Required for version of Dispatcher not greater than 3.3.4.2")]
        public const string OrdersOld = "products";
        public const string OrdersProducts = "orders_products";
        public const string FamilnyjMessage = "familnyj_message";
        public const string FamilnyjPaymentAmount = "familnyj_payment_amount";
        public const string DisplayDataOverride = "display_data_override";
        public const string ClientPayMaxBalance = "client_pay_max_balance";
        public const string PayMaxOverride = "pay_max_override";
        public const string GatewayPayMaxOverride = "gateway_pay_max_override";
        public const string PayMinOverride = "pay_min_override";
        public const string ClientMaxNonIdentifiedSum= "client_non_identified_pay_max_balance";
        public const string ServiceIdOverride = "serv_id_override";   // Ручная подмена ServiceId для платежей,  при заполнении значением отличным от 0, будет проведена транзакция с указанной услугой. 
        public const string ServiceIdOverrideUsed = "serv_id_override_used";   // Значение process_variables  заполняемое перед транзакцией при подмене ServiceId
        public const string PrintData = "print_data";
        public const string GiocDate = "gioc_date";     // Дата заказа из РПС_ГИОЦ
        public const string GiocService = "gioc_service";   // Услуга из РПС_ГИОЦ
        /// <summary>
        /// DisplayDataKey holds the same string, so either constant names this one variable.
        /// </summary>
        public const string DisplayData = "_display_data_";     // Дополнительные данные отображаемые на чеке
        public const string ValidateMessage = "validate_message";
        public const string UseValidationErrorMessageBox = "use_validation_error_message_box";
        public const string ValidationErrorIsInfoMessage = "validation_error_is_info_message";       // Можно показывать ошибку валидации в отдельной форме слева
        public const string VerificationRequired = "verification_required";     // Вызвать процесс идентификации
        public const string VerificationProcessId = "verification_id";
        public const string VerificationProcessIdFirst = "verification_id_first";       // Первый верификационный процесс в транзакции
        public const string VerificationRequiredUsed = "verification_required_used";    // Текущий процесс идентификации
        public const string AllowVerification = "allowverification";    // Включает вызов процесса идентификации в случае, если был превышен лимит баланса и к услуге привязан процесс идентификации 
        public const string ClientBalance = "client_balance";       // Баланс мобильного оператора
        public const string RequestType = "request_type";           // Указывает тип запроса при негативной валидации
        public const string FlashpayId = "flashpay_id";               // код партнера с которым была привязана карта
        public const string SelectedVerificationDocTypeId = "selected_verification_doc_type_id";      // клиент выбрал документ, подтверждающий личность (для идентификации)
        /// <summary>
        /// Заполняется в автоматической услуге для запуска процесса, если после процесса "передачи средств физ. лицу" нужно запросить паспорт отправителя
        /// </summary>
        public const string PassportEnterRequired = "passport_enter_required";
        /// <summary>
        /// При идентификации клиента по внутреннему паспорту тянулась имя переменная passport.
        /// В связи с тем что вероятны случаи когда клиент не может предоставить паспорт к валидации добавлена процедура паспорт/ид карта. Эта переменная определяет что именно было получено
        /// </summary>
        public const string InternalPassportIsIdCard = "internal_passport_is_id_card";

        public const string MoneyTransfersRecipientNotFound = "money_transfers_recipient_not_found"; // Флаг определяет, был ли найден получатель денег
        public const string MoneyTranferCardRegistarationService = "money_tranfer_card_registaration_service"; // Флаг указывает, что процесс запущен процессом регистрации карты для "перевода на карту физ. лица" 
        public const string OrderId = "orderId"; // ID onlineorder  
        public const string PeriodMode = "periodMode"; // Режим показа периодов оплаты ("full" или "not_band")   
        public const string IgnoreValidate = "ignore_validate";     // валидация пропущена
        public const string CommunalAccount = "communal_account";   // результат отправки запроса к ЕПУ
        public const string Okpo = "okpo";   // ОКПО
        /// <summary>
        /// IBAN holds the same "iban" string, so both constants name one variable.
        /// </summary>
        public const string Iban = "iban";
        public const string Fio = "fio";     // ФИО
        public const string Adress = "adress";   // Адрес
        public const string NeedEnterPhoneNumber = "NeedEnterPhoneNumber";   // Необходимо ввести номер телефона клиента
        public const string RequiredEnterPhoneNumber = "RequiredEnterPhoneNumber";
        public const string PayType = "pay_type";   // Способ оплаты 
        public const string TelNumber = "tel_number";   // Номер телефона
        public const string AccNumber = "acc_number";   // Номер лицевого счета
        public const string CardNumber = "card_number";   // Номер карты
        public const string Account = "account";   // номер акка
        public const string AccountNumber = "account_number";   // номер акка
        public const string Pan = "pan";   // номер карты
        public const string ExtServiceId = "ext_serv_id";     // Id услуги из внешней системы финансирования
        public const string Description = "description";      // Описание услуги
        public const string PayerName = "payer_name";   // Имя Отправителя
        public const string SmsCode = "sms_code";     // Код из СМС
        public const string SmsData = "sms_data";     // Данные для запроса к пуш процессингу
        public const string AccessToken = "access_token";     // Токен для запроса к пуш процессингу
        public const string Qrs = "qrs";     // Признак оплаты по QR-коду
        public const string NeedConfirmPhone = "need_confirm_phone";
        public const string ConfirmPhoneCode = "confirm_phone_code";
        public const string FinSystemExtPayId = "fin_system_ext_pay_id";     // Id транзакции в платежной системе (eg PrivatCashService)
        public const string PaymentSystemId = "payment_system_id";     // код провайдера, через которого предлагается будет совершать операцию
        public const string PaymentSystemName = "payment_system_name";     // название провайдера, через которого предлагается будет совершать операцию
        public const string AdditionalParameter1 = "additional_parameter1";     // Дополнительный параметр1
        /// <summary>
        /// Its string is "address", while Adress holds "adress". They are two distinct variables,
        /// and a value written under one is not visible under the other.
        /// </summary>
        public const string Addresss = "address";
        public const string OriginalAdditionalInfo = "original_additionalInfo";    // дополнительная информация оригинального процесса, отображаемая на чеке
        public const string Token = "token";
        public const string AdTags = "ad_tags";
        public const string UtilitiesInputXml = "utilities_input_xml";
        public const string DestName = "dest_name";   // Получаетль
        public const string DestOkpo = "dest_okpo"; // Получаетль
        public const string DestBankMfo = "dest_bank_mfo"; // МФО банка получателя
        public const string DestBankName = "dest_bank_name"; // Имя банка (для хистори)
        /// <summary>
        /// DestAccontNumber holds the same string, so both constants name this one variable.
        /// </summary>
        public const string DestAccountNumber = "dest_account_number"; // Получаетль
        public const string ReceiptDestName = "receipt_dest_name";   // Получаетль
        public const string ReceiptDestOkpo = "receipt_dest_okpo"; // Получаетль
        public const string ReceiptDestAccountNumber = "receipt_dest_account_number"; // Получаетль
        public const string TranDest = "tran_dest";   // Назначение платежа
        public const string IBAN = "iban";
        public const string PayerInn = "payer_inn";   // Инн плательщика
        public const string StructTranDestFlag = "struct_tran_dest_flag";
        public const string StructTranDestPayCod = "struct_tran_dest_pay_cod";
        public const string Meters = "meters";    // Количество показаний в запросе
        public const string GiocMeters = "gioc_meters";  // Количество показаний в ответе
        public const string DisplayOperationType = "display_operation_type";
        public const string Amount = "Amount";
        public const string DoctorFio = "doctor_fio";
        public const string BirthDate = "birth_date";
        public const string UtilitiesOutputXml = "utilities_output_xml";
        public const string NeedValidateUtilities = "need_validate_utilities";
        public const string PayConfirmType = "payConfirmType";
        /// <summary>
        /// По умолчанию после перезапуска процесса идентификации выполняется повторная валидация. С помощью этого параметра её можно отключить
        /// </summary>
        public const string DontRevalidateOnVerification = "dont_revalidate_on_verification";

        //Данные ЕМИТЕНТА(отправителя)
        public const string DestAccontNumber = "dest_account_number";
        public const string DisplayDataKey = "_display_data_";

        #region Финсистемы

        //Данные введенные клиентом
        public const string SenderPhone = "sender_phone";
        public const string ReceiverPhone = "receiver_phone";
        public const string BankName = "bank_name";
        public const string DateTo = "date_to";
        public const string DateFrom = "date_from";
        //-------------------------

        //--- Для квитанции
        public const string PayerFio = "payer_fio";
        public const string RecipientFio = "recipient_fio";
        public const string CreditAccountNumber = "credit_account_number";
        public const string RecipientInn = "recipient_inn";
        public const string RecipientName = "recipient_name";
        public const string RecipientOkpo = "recipient_okpo";
        public const string RecipientMfo = "recipient_mfo";
        public const string CreditMfo = "credit_mfo";
        //-------------------

        public const string CounterType = "counter_type";

        public const string AccountBalance = "account_balance";//Сумма

        public const string UnpaidAmount = "unpaid_amount";      // сумма задолженности

        public const string PayId = "pay_id";           // ID текущей транзакции
        public const string ServName = "serv_name";       // Имя текущей услуги
        /// <summary>
        /// Используется для процесса co_flashpay_non_ident
        /// </summary>
        public const string OriginalPayId = "original_pay_id";

        public const string RequiresExtFinSystemId = "requires_ext_fin_system_id"; // Флаг, определяющий что услуга требует указания внешней финсистемы
        public const string ApplyingNumber = "applying_number"; // номер зявки на гос. услугу
        public const string NfcUsed = "nfc_used";     // Определяет, была ли разблокирована карта через NFC               
        public const string IsTokenCard = "is_token_card";  // Определяет, является ли карта токенизированной

        public const string TokenRequestor = "token_requestor";

        public const string PayerFirstName = "payer_first_name";
        public const string RecipientFirstName = "recipient_first_name";
        public const string PayerSurname = "payer_surname";
        public const string RecipientSurname = "recipient_surname";
        public const string PayerPatronymic = "payer_patronymic";
        public const string RecipientPatronymic = "recipient_patronymic";
        public const string CardValidTill = "card_valid_till";
        public const string PhonePropertyOverride = "phone_property_override";
        public const string PayerPhoneNumber = "payer_phone_number";
        public const string RefundMoneyTransfer = "refund_money_transfer";      // Заполняется процессом отмены перевода. Фактически означает, что перед новым обращением к пуш процессингу нужно запросить отмену предыдущего перевода
        public const string CanRefundMoney = "can_refund_money";
        public const string DestPhoneNumber = "dest_phone_number";
        public const string NeedPay = "need_pay";
        public const string ProcessTransfer = "process_transfer";
        public const string SecretCode = "secret_code";
        public const string ValuteDate = "valute_date";
        public const string MtPersonId = "mt_person_id";                        //Идентификатор процесса получения средств отправителем. При заполнении переменной появляется кнопка "Продолжить перевод" на запросе "Денежный перевод успешно выполнен"
        public const string RecommendedAmount = "recommended_amount";
        /// <summary>
        /// OutstandingDebt holds the same "debt" string, so the two constants read and write a
        /// single variable.
        /// </summary>
        public const string Debt = "debt";
        public const string OutstandingDebt = "debt"; // Задолженность по кредиту
        public const string BlockingReason = "blocking_reason";
        #endregion

        #region Распространение сертификатов
        public const string CheckNfcVerification = "check_nfc_verification";    // Определяет, требуется ли пройти верификацию через NFC-карту
        #endregion

        #region Бронирование билетов в театре "Щукина"
        public const string ProductId = "product_id";   // ID продукта из ответа 
        public const string ProductName = "product_name";   // название спектакля 
        public const string RecipientFullName = "recipient_full_name"; // Имя получателя 

        public const string PayAmount = "pay_amount";   // сумма для зачисления

        public const string CommAmount = "comm_amount";   // Комиссия

        public const string KioskId = "kiosk_id";   // Id кiоска
        #endregion

        #region Flashpay
        public const string IsVerifiedByBank = "is_verified_by_bank";
        public const string IsCardByToken = "is_card_by_token";  // Определяет, была ли карта привязана как токен
        public const string DateOfBirth = "date_of_birth";    // Дата рождения отправителя платежа
        public const string DateOfBirthRecipient = "date_of_birth_recipient";    // Дата рождения получателя платежа
        public const string DateOfBirthEnterRequired = "date_of_birth_enter_required";
        public const string DateOfBirthRecipientEnterRequired = "date_of_birth_recipient_enter_required";
        public const string OrderAmount = "order_amount";     // Сумма перевода
        public const string internalPassport = "internal_passport";     // Код типа документа - паспорт гражданина Украины 
        public const string externalPassport = "external_passport";     // Код типа документа - заграничный паспорт гражданина Украины 
        public const string PermanentResidencePermit = "permanent_residence_permit";     // Код типа документа - вид на постоянное место жительства в Украине 
        public const string TemporaryResidencePermit = "temp_residence_permit";     // Код типа документа - вид на временное проживание в Украине 
        public const string TemporaryCertificateOfACitizenOfUkraine = "temp_cert_citizen_ua";     // Код типа документа - свидетельство о предоставлении временной защиты гражанину Украины 
        #endregion

        #region Переменные для подтверждения клиента

        public const string NeedConfirmClient = "need_confirm_client";     // подтвердить данные отправителя
        public const string NeedConfirmRecipient = "need_confirm_client_recipient";     // подтвердить данные получателя
        public const string ClientConfirmed = "client_confirmed";     // данные клиента подтверждены правильно
        public const string DoNotValidateAfterClientConfirmed = "do_not_validate_after_client_confirmed";     

        public const string FinTelNumber = "fin_tel_number";     // Телефон с которым связана карта
        public const string ClientTelNumber = "client_tel_number";     // Телефон из общих данных процесса
        public const string FinOrAccNumber = "fin_or_acc_number";     // Телефон с которым связана карта, или номер карты
        public const string TelOrAccNumber = "tel_or_acc_number";     // Сначала телефон с которым связана карта а потом сотовый, заполняется в условии ветвления
        public const string CardOrAccNumber = "card_or_acc_number";     // Сначала номер карты с которой осуществляется подтверждение платежа, затем номер карты получателя (заполняется функцией get_card_or_acc_number)
        /// <summary>
        /// This and the other confirmation request types are listed in ConfirmationRequestTypes,
        /// and a new one must be added there too.
        /// </summary>
        public const string GenerateWelvitoCodeRequestType = "generate_welvito_code_ft";
        public const string ResendGenerateWelvitoCodeRequestType = "resend_generate_welvito_code_ft";
        public const string VerifyNfcCardRequestType = "verify_nfc_card";
        public const string ValidateWelvitoCodeFtRequestType = "validate_welvito_code_ft";
        public const string CardReaderValue = "card_reader_value";    // Определяет, была ли введена карта через внешний считыватель
        /// <summary>Valid-till date of the card read by the card reader.</summary>
        public const string CardReaderValidTillValue = "card_reader_valid_till_value";
        /// <summary>Marks the validation started to change the service of a communal payment.</summary>
        public const string ValidationForCommunalChangeService = "ValidationForCommunalChangeService";
        public const string NfcCardValue = "nfc_card_value";        // Определяет, была ли введена карта через NFC                
        public const string WelvitoCodeFt = "welvito_code_ft";
        public const string ForceEnterWelvitoCodeFt = "force_enter_welvito_code_ft";
        public const string ForceEnterFt = "force_enter_ft"; // Принудительный ввод кода ft в СМС (независимо от выбранного у клиента метода)
        public const string ProhibitClientConfirmationViaNFC = "prohibit_payment_confirmation_via_nfc";
        // Использовать метод подтверждения клиента - СМС
        public const string UseSmsForPaymentConfirm = "use_sms_for_payment_confirm";      
        #endregion

        #region CNS (cys) метод - другой звонок

        public const string UseIvrCodeEnter = "use_ivr_code_enter"; 
        public const string UseTelegramCodeEnter = "use_telegram_code_enter"; 
        // Если CNS метод 'по номеру телефона' на последнем знаке звонок
        public const string UseLastDigitsOfСallingNumberEnter = "use_last_digits_of_сalling_number_enter"; 
        public const string UsedIvrCodeEnter = "used_ivr_code_enter";
        // использовать всплывайку с qr 
        public const string UseTelegramPopupQr = "use_telegram_popup_qr"; 
        //использовать метод 'позвонить самому'
        public const string UseCallYourself = "use_сall_yourself_method"; 
        public const string TelegramQrCnsConfirm = "telegram_qr_cns_confirm"; 
        //Количество попыток звонка
        public const string CallNumberOfAttempts = "call_number_of_attempts";
        public const string NeedOpenChooseCnsMethod = "need_open_choose_cns_method";
        //массив кнопок для выбора метода подтверждения
        public const string ChooseCnsMethodButtons = "choose_cns_method_buttons";
        //очистить кнопки выбора метода подтверждения
        public const string ClearChooseCnsMethodButtons = "clear_choose_cns_method_buttons"; 
        //прятать кнопки уже использованных cns методов
        public const string HideUsedCnsMethodButtons = "hide_used_cns_method_buttons";     
        public const string VerificationMethod = "verification_method";     //Метод подтверждения 
        public const string NextRequestTypeToGenWelvito = "next_request_type_to_gen_welvito"; 
        public const string ErrorCode = "error_code";
        public const string ExecuteDate = "execution_date";
        public const string ExecuteDateP = "execution_date_p";

        #endregion

        #region Подтверждение звонком  

        public const string ValidateWelvitoCodeFtCallRequestType = "validate_welvito_code_ft_call";
        
        // Обращение к процессу подтверждения исходящего звонка
        public const string ConfirmFtCallRequestType = "confirm_ft_call";
        
        // Обращение к процессу подтверждения входящего звонка
        public const string ConfirmFTRecallRequestType = "confirm_ft_recall";

        #endregion

        #region Подтверждение Monobank  
        // Обращение к процессу отправки пуша Monobank
        public const string SendMonobankPushRequestType = "send_monobank_push";        
        /// <summary>
        /// Listed both in ConfirmationRequestTypes and in
        /// AlwaysCreateNewIdentificationRequestTypes.
        /// </summary>
        public const string GenerateTelegramQrRequestType = "generate_telegram_qr_code";
        #endregion

        #region Идентификация по ФИО к процессу котрый делает запрос
        /// <summary>
        /// A member of ClientFullNameRequestTypes only. It is not in ConfirmationRequestTypes.
        /// </summary>
        public const string ValidateClientFullNameRequestType = "validate_client_full_name";
        /// <summary>
        /// Used as a request type even though its name has no RequestType suffix. It is listed in
        /// both ClientFullNameRequestTypes and RecipientFullNameRequestTypes.
        /// </summary>
        public const string ValidateRecipientFullName = "validate_recipient_full_name";
        //Определяет, какая переменная с телефоном использована при формировании запроса на квитирование ФИО.
        //'client_tel_number' - телефон отправителя, fin_or_acc_number - телефон получателя s2c
        public const string ValidateClientFullNameTelNumberSetting = "ValidateClientFullName.TelNumber";
        #endregion

        #region Подтверждение статуса телефона клиента через push
        /// <summary>
        /// Counts as a confirmation request type because it is listed in ConfirmationRequestTypes.
        /// </summary>
        public const string TrySendTelegramCode = "try_send_telegram_code";
        #endregion

        #region Payment with card moneypass

        public const string ExtClientId = "ext_client_id";
        public const string ExtIBAN = "ext_iban";
        #endregion

        #region Отправка перевода в ПЦ по ФИО и выбранной платежной системе

        public const string ExtReceiverPhone = "ext_receiver_phone";

        #endregion

        public const string ClientCnsId = "client_cns_id";      // Определяет, через какой источник была идентифицирована карта

        public const string IsBatch = "is_batch";
        public const string СlientСhoiceToPayMax = "client_choice_to_pay_max";     // Выбор клиента, список максимального кол-ва платежей
        public const string DetailsOfPayment = "detailsOfPayment";     // Назначение платежа
        public const string MeestPayerPhone = "meest_payer_phone";     // Номер телефона отправителя заказа на доставку MEEST Экспресс: 
        public const string CommonCategoryId = "common_category_id";
        public const string CourierTelNumber = "couier_tel_number"; // номер телефона курьера Ukrposhta для услуги доставки EMS 
        public const string OperationId = "OperationId"; // Id операции для отчета
        public const string StatusCode = "status_code"; // код ошибки платежного шлюза
        public const string EnterCardNumber = "enter_card_number";
        public const string ExtTransactionId = "ExtTransactionId"; // внешний id

        #region PushProcessing

        public const string UsePushClientIdentification = "use_push_client_identification";  // признак идентификации клиента пушем
        public const string AllowDuplicatePayments = "allow_duplicate_payments"; // Разрешить повторную оплату при таймауте
        public const string ClientIdentificationRequired = "client_identification_required"; // признак обязательной идентификации клиента пуш-процессингом 
        /// <summary>
        /// Listed in ConfirmationRequestTypes like the other push request types.
        /// </summary>
        public const string SendTelriRenPushRequestType = "send_telriren_push";

        #region Groz
        /// <summary>
        /// Дополнительный код вносимый клиентом при переводах Ukrgasbank
        /// </summary>
        public const string ExtWelvitoCode = "ext_welvito_code"; 
        
        


        #endregion


        #region АБанк
        // код авторизации в финсистеме
        public const string AuthCode = "authCode";
        #endregion


        /// <summary>
        /// Необходимость ввода дополнительного кода для Ukrgasbank
        /// </summary>
        public const string NeedEnterExtWelvitoCode = "need_enter_ext_welvito_code"; 
        #endregion

        public const string NeedEnterAmount = "NeedEnterAmount";
        #region Мандаринка

        public const string ServiceCode = "service_code"; // код услуги из каталога услуг Mandarinka 

        #endregion

        public const string CommissionsOverride = "commissions_override"; // обработчикКомиссий, если пусто то обработчик будет взят из процесса
        #region КИВИ

        public const string BillNumber = "bill_number"; // ID транзакции в ПЦ КИВИ
        public const string RefStan = "ref_stan"; // код возврата 

        #endregion
        
        #region Pim
        //Идентификатор валюты счета в системе ПИМ. 
        public const string CurrencyISO = "currency_iso"; 
        #endregion
        
        // Флаги конфигурации комиссий
        public const string UseBaseCommissionForOverrideService = "use_base_commission_for_override_service";

        public const string ShipmentNumber = "shipment_number";
        public const string IsFaultPaymentBatch = "is_fault_payment_batch"; // признак провала батча

        public const string Parcelcode = "parcelcode"; // применяется для оверрайдов из UP в услугу Д2Д отправка

        public const string RecipientType = "recipient_type"; // тип получателя, например общественной организации или государственное учреждение и т.д.
        public const string PayOpenInterval = "pay_open_interval";
        public const string EICCode = "eic_code";
        public const string PaymentTemplate = "payment_template"; // переменная для хранения массива шаблона подтверждения оплаты 

        /// <summary>
        /// Требует перейти на страницу шаблона подтверждения платежа
        /// </summary>
        public const string NeedToOpenPaymentTemplatePage = "need_to_open_payment_template_page";
        public const string PayerInnEnterRequired = "payer_inn_enter_required"; // разрешает показ ввода payer_inn

        // метод для отправки пуша Brisatia
        public const string SendBrisaTiaPushRequestType = "send_brisatia_push";

        public const string Email = "email"; // имя переменной хранит e-mail клиента
        public const string NeedEnterEmail = "NeedEnterEmail"; 

        public const string HideCommissionsOnServiceAmountPage = "hide_commissions_on_service_amount_page"; // спрятать комиссию на странцие ввода суммы сервиса

        public const string IsQuestionnairePush = "is_questionnaire_push"; // признак проведения пуш-опроса
        

        public const string Commission = "commission";

        public const string NeedEnterFullName = "need_enter_full_name";   // необходимо ввести ФИО отправителя

        public const string ShowBankCommissionOnPayout = "show_bank_commission_on_payout";

        public const string Url = "url";

        public const string MovedToMainMenu = "moved_to_main_menu";

        public const string PayoutValidatorError = "payout_validator_error";

        public const string ValidatorNotRespond = "validator_not_respond"; // Признак что валидатор недоступен для валидации услуги

        public const string ServiceNameOverride = "service_name_override"; // переопределяет название услуги

        public const string AllowedVerificationTypeId = "allowed_verification_type_id";

        public const string GercAdditionalData = "GercAdditionalData";

        /// <summary>
        /// Параметр, указывает валидация результата выполнения платежа или нет. Нужно для правильного показа данных. Когда платежа не было, то нет смысла применять параметры операции.
        /// </summary>
        public const string IsPaymentValidate = "IsPaymentValidate";

        /// <summary>
        /// позволяет принудительно указывать метод cns к которому будет переведен клиент при подтверждении платежа. 
        /// </summary>
        public const string ForceCnsMethod = "force_cns_method";
        /// <summary>
        /// значение переменной 'force_cns_method' - телеграм
        /// </summary>
        public const string TelegramCnsMethod = "telegram_cns_method";

        /// <summary>
        /// значение переменной 'force_cns_method' - let_call_me для принудительного перехода на квитирование звонком 
        /// </summary>
        public const string CallMeCnsMethod = "call_me_cns_method";

        /// <summary>
        ///  позволяет перезаписать параметр с типом квитирования
        /// </summary>
        public const string CallYourselfMethod = "call_yourself_cns_method";

        /// <summary>
        /// Требует при выполнении перезапросить отправку сведений в процесс 
        /// </summary>
        public const string NeedValidateAfterVerification = "need_validate_after_verificaton";

        #region elektro-mereja
        /// <summary>
        /// переменная для заполнения скриптом темплейта для коммунальных счетов 
        /// </summary>
        public const string CommunalTemplate = "communal_template";
        /// <summary>
        /// шаблон вывода списка коммунальных услуг
        /// </summary>
        public const string CommunalSelectValuePageTemplate = "communal_select_value_page_template";
        /// <summary>
        /// позволяет определить пользовательские кнопки которые будут использоваться для коммунальных услуг 
        /// </summary>
        public const string CommunalSelectedValueData = "communal_selected_value_data";
        #endregion elektro-mereja

        #region Bazis
        /// <summary>
        /// идентификатор киоска (терминала) в Dispatcher
        /// </summary>
        public const string ExtKioskId = "ext_kiosk_id";

        /// <summary>
        /// область расположения киоска в Dispatcher 
        /// </summary>
        public const string ExtKioskRegion = "ext_kiosk_region";
        /// <summary>
        /// город расположения киоска в Dispatcher 
        /// </summary>
        public const string ExtKioskCity = "ext_kiosk_city";
        /// <summary>
        /// адрес расположения киоска в Dispatcher 
        /// </summary>
        public const string ExtKioskAddress = "ext_kiosk_address";

        #endregion

        #region vstaton
        /// <summary>
        /// наименование получателя дохода в процессе "передача средств юр. лицу" 
        /// </summary>
        public const string RevenueDestName = "revenue_dest_name";
        /// <summary>
        /// окпо получателя дохода в процессе "передача средств юр. лицу"
        /// </summary>
        public const string RevenueDestOkpo = "revenue_dest_okpo";
        /// <summary>
        /// ФИО Довереного лица (в процессе "передача средств юр. лицу") 
        /// </summary>
        public const string RevenueConfidantName = "revenue_confidant_name";
        /// <summary>
        /// паспорт довереного лица (в процессе "передача средств юр. лицу")
        /// </summary>
        public const string RevenueConfidantPassport = "revenue_confidant_passport";
        /// <summary>
        /// ОКПО довереного лица (в процессе "передача средств юр. лицу")
        /// </summary>
        public const string RevenueConfidantOkpo = "revenue_confidant_okpo";
        /// <summary>
        /// 1 - когда указано Доверенное лицо, 0 - когда не указано
        /// </summary>
        public const string RevenueProxy = "revenue_proxy";
        #endregion

        public const string BlockBackButtonOnPay = " block_back_button_on_pay"; // параметр для ограничения кнопки Назад

       
        #region Bazis-B

        public const string BudgetClassificationName = "budget_classification_name";
        public const string BudgetClassificationCode = "budget_classification_code";
        public const string BudgetDestOkpo = "budget_dest_okpo";
        public const string BudgetDestName = "budget_dest_name";

        public const string BudgetCity = "budget_city";
        /// <summary>
        /// Переменная, для указания Получателя платежа 
        /// </summary>
        public const string BudgetDestinationOkpo = "budget_destination_okpo";
        public const string BudgetDestinationName = "budget_destination_name";
        #endregion


        //Тип push-уведомления
        public const string PushType = "push_type";

        public const string BankSubproductId = "bank_subproduct_id";

        public const string IsCardTokenized = "is_card_tokenized";

        public const string QrData = "qr_data";

        #region MovesGroupe
        /// <summary>
        /// Позволяет пропустить страницу ввода информации о получателе
        /// </summary>
        public const string SkipRecipientInfo = "skip_recipient_info";
        #endregion

        #region Денеми

        /// <summary>
        /// Номер карты отправителя c2c 
        /// </summary>
        public const string PayerCardNumber = "payer_card_number";
        #endregion

        /// <summary>
        /// Определяет, является ли карта детской (до 16 лет)
        /// </summary>
        public const string IsChildCard = "is_child_card";

        /// <summary>
        /// Не повышать лимит для детских карт
        /// </summary>
        public const string DoNotRaiseLimitForChildCards = "do_not_raise_limit_for_child_cards"; 
        public const string RevalidateAllServices = "revalidate_all_services";     // Перепроверять все услуги

        #region P2P/S2C
        public const string NeedConfirmRecipientFullName = "need_confirm_recipient_full_name";
        /// <summary>
        /// флаг подтверждения ФИО перед совершением транзакции
        /// </summary>
        public const string NeedConfirmFullName = "need_confirm_full_name";
        public const string FullNameConfirmed = "full_name_comfirmed";
        public const string FullNameConfirmedData = "full_name_comfirmed_data"; 
        public const string RecipientFullNameConfirmed = "recipient_full_name_comfirmed";
        public const string ClientFullNameId = "client_full_name_id";
        public const string RecipientFullNameId = "recipient_client_full_name_id"; 
        public const string LastClientFullNameId = "last_client_full_name_id";
        public const string LastVerificationClientFullNameId = "last_verification_client_full_name_id";
        public const string FullNameVerificationId = "full_name_verification_id";
        public const string RecipientFullNameVerificationId = "recipient_full_name_verification_id";
        #endregion

        public const string AmountAlert = "amount_alert";

        /// <summary>
        /// согласие клиента на совершение звонков
        /// </summary>
        public const string AgreeWithCall = "agree_with_call";

        public const string UseParentServiceOnBackProcess = "use_parent_service_on_back_process";

        public const string InvoiceCode = "invoice_code";

        #region ukrkosmos
        public const string InnFullMask = "inn_full_mask";
        public const string InnProcessMask = "inn_process_mask";
        #endregion

        #region yaspo
        public const string InnCompleteMask = "inn_complete_mask";
        #endregion

        #region Единая
        public const string EnablePaymentBatchCountLimitCheck = "enable_payment_batch_count_limit_check";
        #endregion

        #region Осмп

        /// <summary>
        /// код услуды у паркинга 
        /// </summary>
        public const string ParkingServiceId = "parking_service_id";
        /// <summary>
        /// выбранное время старта для выбранных номерных знаков 
        /// </summary>
        public const string ParkingStartTime = "parking_start_time";
        /// <summary>
        /// выбранное время финиша для выбранных номерных знаков 
        /// </summary>
        public const string ParkingEndTime = "parking_end_time";
        /// <summary>
        /// продолжительность услуги 
        /// </summary>
        public const string ParkingDuration = "parking_duration";
        #endregion

        /// <summary>
        /// Валидация и проведение платежа. Применяем ValidateAndPaymentTypeKeys
        /// </summary>
        public const string ValidateAndPaymentKeys = "validate_and_payment_keys";

        /// <summary>
        /// Передается при отклонении
        /// </summary>
        public static string FixedPrice => "fixed_price";

        /// <summary>
        /// Unlike the const keys, PaySum, Ticket, SubProviderId, FlashpayPayId and FixedPrice are
        /// properties. They cannot be used as switch case labels or attribute arguments, and they
        /// are read at run time instead of being inlined into callers. Each read returns the same
        /// literal.
        /// </summary>
        public static string PaySum => "pay_sum";

        public static string Ticket => "ticket";

        public static string SubProviderId => "sub_provider_id";

        public static string FlashpayPayId => "flashpay_pay_id";

        /// <summary>
        /// PaySum and FixedPrice are properties, so this initializer does not depend on where other
        /// static fields are declared. Lookups on the array are a linear scan over three names.
        /// </summary>
        public static string[] NonOverrideablePaySums = new[]
        {
            PayMaxOverride,
            PaySum,
            FixedPrice
        };

        /// <summary>
        /// The 12 request types treated as confirmation steps. A new confirmation request type
        /// counts as one only after it is added here. The set uses the default ordinal,
        /// case-sensitive string comparison, so a value that differs only in letter case does not
        /// match. TrySendTelegramCode is a member even though its name has no RequestType suffix.
        /// The full-name validation request types are not members.
        /// </summary>
        public static readonly HashSet<string> ConfirmationRequestTypes = new HashSet<string>
        {
            VerifyNfcCardRequestType,
            GenerateWelvitoCodeRequestType,
            ResendGenerateWelvitoCodeRequestType,
            ValidateWelvitoCodeFtRequestType,
            ValidateWelvitoCodeFtCallRequestType,
            ConfirmFtCallRequestType,
            ConfirmFTRecallRequestType,
            SendMonobankPushRequestType,
            SendTelriRenPushRequestType,
            SendBrisaTiaPushRequestType,
            GenerateTelegramQrRequestType,
            TrySendTelegramCode
        };

        /// <summary>
        /// Holds only GenerateTelegramQrRequestType. Because it is a List, Contains compares
        /// entries one by one with ordinal string equality.
        /// </summary>
        public static readonly List<string> AlwaysCreateNewIdentificationRequestTypes = new List<string>
        {
            GenerateTelegramQrRequestType
        };

        /// <summary>
        /// Holds both the client and the recipient full-name request types, so a match here does
        /// not tell the two apart. Check RecipientFullNameRequestTypes, its one-entry subset, when
        /// the recipient case matters.
        /// </summary>
        public static readonly List<string> ClientFullNameRequestTypes = new List<string>
        {
            ValidateClientFullNameRequestType,
            ValidateRecipientFullName
        };

        public static readonly List<string> RecipientFullNameRequestTypes = new List<string>
        {
            ValidateRecipientFullName
        };

        #region Cleanup Variables

        /// <summary>
        /// Feeds CleanupVariables, so a card-input variable that must be reset with the others has
        /// to be listed here or in ClientIdentificationVariables.
        /// </summary>
        public static readonly HashSet<string> CardReaderVariables = new HashSet<string>
        {
            CardReaderValue,
            NfcUsed,
            IsTokenCard,
            CardValidTill
        };

        /// <summary>
        /// Covers the sender and recipient full-name flags and verification ids. ClientFullNameId,
        /// RecipientFullNameId, LastClientFullNameId and FullNameConfirmedData are not members, so
        /// they stay out of CleanupVariables.
        /// </summary>
        public static readonly HashSet<string> ClientIdentificationVariables = new HashSet<string>
        {
            ClientConfirmed,
            ClientCnsId,
            WelvitoCodeFt,
            NeedConfirmFullName,
            NeedConfirmRecipientFullName,
            RecipientFullNameConfirmed,
            FullNameConfirmed,
            RecipientFullNameVerificationId,
            FullNameVerificationId
        };

        /// <summary>
        /// Built once during type initialization from the two sets above. Static fields are
        /// initialized in declaration order, so moving this field above either set would hand
        /// Concat a null and make the type initializer throw. The result is a separate copy: adding
        /// to CardReaderVariables or ClientIdentificationVariables at run time does not change it.
        /// The two sets have 4 and 9 distinct names, giving 13 here.
        /// </summary>
        public static readonly HashSet<string> CleanupVariables = new HashSet<string>(CardReaderVariables.Concat(ClientIdentificationVariables));

        #endregion Cleanup Variables

        public static string RevalidateOrdersProducts = "revalidate_orders_products";

        /// <summary>
        /// Mixes constants with five literal names that have no constant in this class, so
        /// searching for constant usages will not find every member. Keep each literal spelled
        /// exactly as the variable it names. Matching is ordinal and case-sensitive.
        /// </summary>
        public static HashSet<string> ValidateAndPaymentTypeKeys = new HashSet<string>
        {
            OrdersProducts,
            CommunalTemplate,
            CommunalSelectValuePageTemplate,
            "generic_template",
            "generic_properties_list",
            "generic_live_values",
            "generic_list_filter",
            "service_list"
        };

        #region Fizyk

        /// <summary>
        /// RecipientInfo properties keys
        /// </summary>
        public static class RecipientInfo
        {
            /// <summary>
            /// The "_ri_" prefix keeps these strings apart from outer keys with similar names, such
            /// as Address ("address"). They therefore never collide in one variable store.
            /// </summary>
            public const string FullName = "_ri_full_name";
            public const string Passport = "_ri_passport";
            public const string TaxNumber = "_ri_tax_number";
            public const string Address = "_ri_address";
            public const string Birthdate = "_ri_birthdate";
            public const string Birthplace = "_ri_birthplace";

            public static List<string> All = new List<string>
            {
                FullName,
                Passport,
                TaxNumber,
                Address,
                Birthdate,
                Birthplace
            };
        }

        #endregion Fizyk

        #region DisplayData Keys
        /// <summary>
        /// Name variables for create own display data
        /// </summary>
        public static class DisplayValues
        {
            /// <summary>
            /// Most names carry the "_dv_" prefix, which keeps them apart from outer keys with the
            /// same constant name, such as KioskId ("kiosk_id") and PayAmount ("pay_amount").
            /// </summary>
            public const string PaymentSystemName = "_dv_ps_name"; // ProvId
            public const string ValuteDate = "display_valute_date";
            public const string KioskId = "_dv_kiosk_id";
            public const string DestOkpo = "_dv_dest_okpo";
            public const string DestBankName = "_dv_dest_bank_name"; // ProvId
            public const string DestAccountNumber = "_dv_dest_account_number";
            public const string DestAccountNumberP = "_dv_dest_account_number_p";
            public const string TranDest = "_dv_tran_dest";
            public const string TranDestP = "_dv_tran_dest_p";
            public const string PayerName = "_dv_payer_name";
            public const string PayerNameP = "_dv_payer_name_p";
            public const string RecipientName = "_dv_recipient_name";
            public const string RecipientNameP = "_dv_recipient_name_p";
            public const string RecipientOkpo = "_dv_recipient_okpo";
            public const string RecipientOkpoP = "_dv_recipient_okpo_p";
            public const string RecipientMfo = "_dv_recipient_mfo";
            public const string AcquireName = "_dv_acquire_name";
            public const string ExecutionDate = "_dv_execution_date";
            public const string ExecutionDateP = "_dv_execution_date_p";
            public const string Amount = "_dv_amount"; // ProvAmount
            public const string PayAmount = "_dv_pay_amount";
            public const string CommAmount = "_dv_comm_amount"; // SysFee
            public const string AdditionalInformation = "_dv_additional_information";
            public const string TranDestWeb = "_dv_tran_dest_web";
            public const string ExternalTerminalName = "_dv_external_terminal_name";
            public const string PaymentSystem = "_dv_payment_system";
            public const string OperationType = "_dv_operation_type";

            /// <summary>
            /// Lists 20 of the 27 names above. The seven names ending in P and RecipientMfo are not
            /// members, so code that walks All leaves them out.
            /// </summary>
            public static List<string> All = new List<string>
            {
                PaymentSystemName,
                ValuteDate,
                KioskId,
                DestOkpo,
                DestBankName,
                DestAccountNumber,
                TranDest,
                PayerName,
                RecipientName,
                RecipientOkpo,
                AcquireName,
                ExecutionDate,
                OperationType,
                PaymentSystem,
                ExternalTerminalName,
                TranDestWeb,
                AdditionalInformation,
                CommAmount,
                PayAmount,
                Amount
            };
        }
        #endregion

        #region Переменные верификации юзердата

        public static class VerificationMethodName
        {
            public const string DiiaQr = "DiiaQr";
            public const string DiiaQrSign = "DiiaQrSign";
            public const string DiiaQrInTwoStep = "DiiaQrInTwoStep";
            public const string MonobankQuestionnaire = "MonobankQuestionnaire";

            /// <summary>
            /// Only the three QR-based method names. The fourth name above is not a member.
            /// </summary>
            public static string[] VerificationQrPages =
            {
                DiiaQr,
                DiiaQrSign,
                DiiaQrInTwoStep
            };
        }

        #endregion

        #region Переменные для переводов по Iban

        /// <summary>
        /// Reached as ValidationDataKey.IbanTransfers. NewIban ("new_iban") is a separate variable
        /// from the outer Iban ("iban").
        /// </summary>
        public static class IbanTransfers
        {
            public const string IbanLimitsData = "iban_limits_data";
            public const string IsChangeIbanProcess = "is_change_iban_process";
            public const string NewIban = "new_iban";
            public const string NeedShowIbanEnterPage = "need_show_iban_enter_page";
            public const string NeedShowTaxNumEnterPage = "need_show_tax_num_enter_page";
            public const string NeedСhooseLimits = "need_choose_limits";
            public const string LimitType = "limit_type";
            public const string WithoutVerification = "without_verification";
            public const string WithVerification = "with_verification";
            public const string IbanNotLinked = "iban_not_linked";
        }

        #endregion

        #region Удаленная идентификация Push процессингом

        public static class PushIdentificationTypes
        {
            public const string Monobank = "monobank";
            public const string Telriren = "telriren";
            public const string BrisaTia = "brisatia";
        }

        #endregion
    }
}
