/*
 * Finds a working bill validator on one serial port and returns it as an ICashValidator. Create
 * first pins the port in SerialPortManager. If the settings allow running without hardware, it
 * tries the do-nothing NullValidator. Otherwise it probes the hardware families in a fixed order,
 * taking only those whose bits are set in the requested flags. For each candidate it builds the
 * driver, runs the beforeOpen callback and calls Open. The first candidate whose Open does not
 * throw is returned. If every attempt fails, Create throws ValidatorException with
 * DEVICE_NOT_FOUND.
 */
using System;
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Interfaces.CashValidator.Events;
using Interfaces.Exceptions;
using Utilities;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    using Validators = Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Класс для работы с купюроприемниками для разных сетей.
    /// </summary>
    public class CashValidator
    {
        /// <summary>
        /// Определение подключенного купюрника 
        /// </summary>
        /// <param name="validator">Тип купюрника, который пытаемся определить</param>
        /// <param name="comPort">COM-порт, на котором ищем купюрник</param>
        /// <param name="beforeOpen">Действие перед открытием купюрника</param>
        /// <param name="afterError">Действие при ошибке определения купюрника</param>
        /// <returns>Экземпляр класса ICashValidator</returns>
        public static ICashValidator Create(Validators validator, string comPort, Action<ICashValidator> beforeOpen = null, Action<ICashValidator> afterError = null)
        {
            Logger.Debug("Определение купюроприемников...");
            // The port is stored in shared static state before any driver is built, so every
            // candidate below is set to this one port rather than scanning others.
            SerialPortManager.FixedComPort = comPort;
            try
            {
                // If the settings manager cannot be resolved, or ValidatorSettings is null, the
                // exception lands in the outer catch. No hardware is probed in that case, and the
                // call ends with DEVICE_NOT_FOUND.
                var settings = DependencyManager.Resolve<SettingsConfig.SettingsManager>().Settings;
                if (settings != null)
                {
                    // Allowing work without a validator only puts NullValidator first. If its Open
                    // throws, control falls through to the hardware probes below rather than
                    // failing.
                    if (settings.ValidatorSettings.AllowWorkWithOutValidator)
                    {
                        Logger.Debug("Работа без купюрника");
                        try
                        {
                            NullValidator nullValidator = new NullValidator();
                            // beforeOpen runs before Open, so a caller can attach handlers to the
                            // instance and catch the events Open raises. An exception thrown by
                            // the callback is caught like a failed Open.
                            if (beforeOpen != null)
                            {
                                beforeOpen(nullValidator);
                            }
                            nullValidator.Open();
                            Logger.Debug("Купюроприемник NullValidator найден");
                            return nullValidator;

                        }
                        catch (ValidatorException e)
                        {
                            Logger.Debug("Купюроприемник NullValidator не найден (" + e.ValidatorStatusCode + ")");

                            // afterError always gets null here, not the instance that failed, so a
                            // callback cannot tell which candidate it was told about.
                            if (afterError != null) afterError(null);
                        }
                        catch (Exception e)
                        {
                            Logger.Debug("Ошибка при определении купюроприемника NullValidator (" + e.Message + ")");

                            if (afterError != null) afterError(null);
                        }
                    }
                }

                #region Smart Payout
                // The test needs every bit of the Payout flag to be present in the request. With
                // ITL|CashCode requested, this block is skipped and ITL is the first hardware
                // probed.
                if ((validator & Validators.Payout) == Validators.Payout)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников Smart Payout...");
                        // The order of these blocks sets the priority. If the request covers
                        // several families, the first one whose Open succeeds is returned and
                        // later ones are never tried.
                        ITLPayout.PayoutValidator itlPayoutValidator = new ITLPayout.PayoutValidator();
                        if (beforeOpen != null)
                        {
                            beforeOpen(itlPayoutValidator);
                        }
                        itlPayoutValidator.Open();
                        Logger.Debug("Купюроприемник Smart Payout найден");
                        return itlPayoutValidator;
                    }
                    catch (ValidatorException e)

                    {
                        Logger.Debug("Купюроприемник Smart Payout не найден (" + e.ValidatorStatusCode + ")");

                        // A ValidatorException here means the device answered badly or not at all.
                        // The loop moves on to the next family instead of stopping.
                        if (afterError != null) afterError(null);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugFormat("Ошибка при определении купюроприемника Smart Payout ({0}) \r\n" +
                                     " StackTrace :{1}",
                                     e.Message, e.StackTrace);
                        if (afterError != null) afterError(null);
                    }
                }

                #endregion Smart Payout

                #region ITL
                // ITL is tried only after Smart Payout has failed or was not requested.
                if ((validator & Validators.ITL) == Validators.ITL)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников ITL...");

                        ITL.NVValidator itlValidator = new ITL.NVValidator();
                        if (beforeOpen != null)
                        {
                            beforeOpen(itlValidator);
                        }
                        itlValidator.Open();
                        Logger.Debug("Купюроприемник ITL найден");
                        return itlValidator;

                    }
                    catch (ValidatorException e)
                    {
                        Logger.Debug("Купюроприемник ITL не найден (" + e.ValidatorStatusCode + ")");

                        if (afterError != null) afterError(null);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugFormat("Ошибка при определении купюроприемника ITL ({0}) \r\n" +
                                     " StackTrace :{1}",
                                     e.Message, e.StackTrace);
                        if (afterError != null) afterError(null);
                    }
                }
                #endregion ITL

                #region CashCode
                // CashCode is probed after both ITL families.
                if ((validator & Validators.CashCode) == Validators.CashCode)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемника CashCode...");
                        CashCode.CashCodeValidator ccValidator = new CashCode.CashCodeValidator();
                        if (beforeOpen != null)
                        {
                            beforeOpen(ccValidator);
                        }
                        ccValidator.Open();
                        Logger.Debug("Купюроприемник CashCode найден");
                        return ccValidator;
                    }
                    catch (ValidatorException e)
                    {
                        Logger.Debug("Купюроприемник CashCode не найден (" + e.ValidatorStatusCode + ")");

                        if (afterError != null) afterError(null);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugFormat("Ошибка при определении купюроприемника CashCode ({0}) \r\n" +
                                     " StackTrace :{1}",
                                     e.Message, e.StackTrace);
                        if (afterError != null) afterError(null);
                    }
                }
                #endregion CashCode

                #region CashFlow
                // CashFlow is probed only when none of the earlier requested families opened.
                if ((validator & Validators.CashFlow) == Validators.CashFlow)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников CashFlow...");
                        CashFlow.CashFlowValidator cfValidator = new CashFlow.CashFlowValidator();
                        if (beforeOpen != null)
                        {
                            beforeOpen(cfValidator);
                        }
                        cfValidator.Open();
                        Logger.Debug("Купюроприемник CashFlow найден");
                        return cfValidator;
                    }
                    catch (ValidatorException e)
                    {
                        Logger.Debug("Купюроприемник CashFlow не найден (" + e.ValidatorStatusCode + ")");

                        if (afterError != null) afterError(null);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugFormat("Ошибка при определении купюроприемника CashFlow ({0}) \r\n" +
                                     " StackTrace :{1}",
                                     e.Message, e.StackTrace);
                        if (afterError != null) afterError(null);
                    }
                }
                #endregion CashFlow

                #region JCM
                // JCM is the last family tried. If it fails, the only path left is the
                // DEVICE_NOT_FOUND throw after the outer try.
                if ((validator & Validators.JCM) == Validators.JCM)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников JCM...");
                        JCM.JcmValidator jcmValidator = new JCM.JcmValidator();
                        if (beforeOpen != null)
                        {
                            beforeOpen(jcmValidator);
                        }
                        jcmValidator.Open();
                        Logger.Debug("Купюроприемник JCM найден");
                        return jcmValidator;


                    }
                    catch (ValidatorException e)
                    {
                        Logger.Debug("Купюроприемник JCM не найден (" + e.ValidatorStatusCode + ")");

                        if (afterError != null) afterError(null);
                    }
                    catch (Exception e)
                    {
                        Logger.DebugFormat("Ошибка при определении купюроприемника JCM ({0}) \r\n" +
                                     " StackTrace :{1}",
                                     e.Message, e.StackTrace);
                        if (afterError != null) afterError(null);
                    }
                }
                #endregion JCM
            }
            catch (Exception e)
            {
                Logger.Error("Ошибка при определении купюроприемников", e);
            }

            Logger.Debug("Купюрники не найдены. ");
            // This is reached whenever nothing was returned: no flags matched, every Open threw,
            // or the outer catch fired. Callers therefore never get null from Create.
            throw new ValidatorException(ValidatorStatusCode.DEVICE_NOT_FOUND);
        }

        /// <summary>
        /// One named logger is shared by every Create call. It writes the probe trace at debug
        /// level and outer failures at error level.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("CashValidator");
    }

    /// <summary>
    /// "Пустой" купюрник - заглушка для спец. кодов.
    /// </summary>
    public class NullValidator : BaseValidator
    {
        #region Properties
        /// <summary>
        /// Fixed identity strings let code that logs or shows device details work without hardware.
        /// </summary>
        public override string PartNumber
        {
            get { return "NullValidator v1.0"; }
        }

        public override string SerialNumber
        {
            get { return "1.0.0.1"; }
        }

        public override string PortName
        {
            // The port name is constant, and the setter ignores whatever value it is given.
            get { return "NullPort"; }
            set { }
        }

        public override byte[] AssetNumber
        {
            // A new empty array is built on each read, so callers get zero asset bytes and no
            // shared buffer.
            get { return new byte[] { }; }
        }

        public override ValidatorState CurrentState
        {
            // The default enum value is reported as the state, and it never changes because Poll
            // does nothing.
            get { return default(ValidatorState); }
        }

        public override int MaxBillIndex
        {
            // Zero bill slots are reported, though IsBillSupported still answers true for any
            // index.
            get { return 0; }
        }

        public override bool IsOpen
        {
            // Reports open even before Open is called, so open-state checks never block this stub.
            get { return true; }
        }

        public override Validators ValidatorType
        {
            // It reports the All flag rather than one family, so checks on ValidatorType see every
            // family's bits.
            get { return Validators.All; }
        }
        #endregion Properties

        #region Methods
        public override void Open()
        {
            // Open only raises the base class's initializing and then disabled notifications. A
            // handler attached in beforeOpen sees this same sequence, but no port is touched.
            OnInitializing();
            OnDisabled();
        }

        public override void Reset()
        {

        }
        
        public override void Disable()
        {

        }

        public override void Enable(bool bEscrow) 
        {

        }

        public override void StackBill()
        {

        }

        public override void ReturnBill()
        {

        }

        public override void HoldBill()
        {

        }

        /// <summary>
        /// Every index counts as supported, negative or out of range included.
        /// </summary>
        public override bool IsBillSupported(int index)
        {
            return true;
        }

        public override BillInfo GetBillInfo(int index)
        {
            // Both lookups hand back a fresh default BillInfo whatever the index, amount or
            // currency, so no real bill data exists here.
            return new BillInfo();
        }

        public override BillInfo GetBillInfo(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            return new BillInfo();
        }

        public override string GetRejectCodeDescr(ValidatorRejectCode code)
        {
            // The same fixed text is returned for every reject and failure code.
            return "Unknown error";
        }

        public override string GetFailureCodeDescr(ValidatorFailureCode code)
        {
            return "Unknown error";
        }

        public override int GetBillIndex(ulong ulDenom, ValidatorCurrency validatorCurrency)
        {
            // Every amount and currency maps to index 0.
            return 0;
        }

        public override ValidatorCurrency GetCurrency(char[] countryCode)
        {
            // The country code is ignored, and RUB is returned even for a null or empty array.
            return ValidatorCurrency.RUB;
        }

        /// <summary>
        /// Both ref arguments are left as the caller passed them, so a polling loop sees no state
        /// change and no bill data.
        /// </summary>
        public override void Poll(ref ValidatorState validatorState, ref byte data)
        {

        }

        public override void Detect()
        {

        }

        public override bool Identify()
        {
            // Identification always succeeds, so any check that relies on it accepts the stub.
            return true;
        }

        /// <summary>
        /// The bill table stays empty. Loading and refreshing do nothing, which fits the zero
        /// MaxBillIndex.
        /// </summary>
        public override void InitializeBillTable()
        {

        }
        public override void UpdateBillTable()
        {

        }
        #endregion Methods
    }
}
