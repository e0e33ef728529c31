/*
 * Carries out remote kiosk commands: moving banknotes from the payout module to the stacker, POS
 * settlement, firewall lockdown, certificate regeneration, printer reinitialization and sending AT
 * commands to a modem. Most handlers take the updates-service client and a KioskCommand, record
 * the outcome in ExecutedSuccess and ErrorMessage, and finish by calling SetCommandStatus(client)
 * to report it. Several handlers write to the shared `command` field rather than their parameter,
 * so that field has to refer to the command being run. The banknote move is the only asynchronous
 * step: it waits on ValidatorFloated, which the validator event handlers signal through EndMove.
 */
using Interfaces;
using log4net;
using Newtonsoft.Json;
using NetFwTypeLib;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Certificates;
using Garvifen.BusinessObjects.ATCommands;
using Garvifen.BusinessObjects.Firewall;
using Garvifen.BusinessObjects.Kiosk;
using Garvifen.BusinessObjects.PR;
using Garvifen.Terminal.Modules;
using Garvifen.TerminalServer.UpdatesService;
using SettingsConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Utilities;
using Utilities.ExtensionHelpers;

namespace RemoteController
{
    internal partial class RemoteController : IRemoteController, IInitializable
    {
        /// <summary>
        /// Sends the payout-to-stacker move, then blocks up to 8 minutes until a validator event or
        /// the timeout ends it. Each refusal case (no payout support, full cassette, empty payout,
        /// rejected command) appends a reason and marks the command as failed.
        /// </summary>
        private void MoveBillsFromPayoutToStacker(IUpdatesService client, KioskCommand kioskCommand)
        {
            // Waits up to 5 for the default page before any device work starts; the unit of that
            // value is set by DefaultPageWaiter.
            DefaultPageWaiter.Wait(null, 5);
            Logger.InfoFormat("Комнада на звантаження банкнот з видачі в стекер.");
            // Declared outside the try so that the finally block can unsubscribe from the same
            // validator instance.
            Interfaces.CashValidator.ICashValidator validator = null;
            try
            {
                // If PaymentsReceiver is null, the null-conditional leaves validator null, but the
                // next line then dereferences PaymentsReceiver and throws, which the catch turns
                // into a failed command.
                validator = PaymentsReceiver?.Validator;
                var isError = false;
                // Refreshes the payout contents before CanPayout is read below.
                PaymentsReceiver.UpdatePayoutAvailableBills();
                if (validator != null && validator.IsPayout)
                {
                    if (validator.CurrentState != Interfaces.CashValidator.Enums.ValidatorState.Full)
                    {
                        if (PaymentsReceiver.CanPayout)
                        {
                            var textError = string.Empty;
                            // On a false result, textError holds the reason, which is appended to
                            // the command message in the else branch.
                            if (PaymentsReceiver.MoveAllBillsFromPayoutToStacker(out textError, Garvifen.BusinessObjects.PR.PrState.ManualMovePayoutCash))
                            {
                                // ждать событие только после успешной отправки команды по перемещению, не дожидаясь ни перехода в состояние простоя, ни завершения команды
                                ValidatorFloated.Reset();
                                validator.SmartEmptied += Validator_BillsMoved;
                                validator.Disabled += Validator_Disabled;
                                validator.ErrorDuringPayout += Validator_ErrorDuringPayout;
                                validator.Failure += Validator_Failure;

                                // даем 8 минут на перемещение банкнот (АР инфо)
                                if (!ValidatorFloated.WaitOne(TimeSpan.FromMinutes(8)))
                                {
                                    // Timeout path: handlers are removed and the event is set here
                                    // because EndMove never ran, then EndBillMoving closes the
                                    // operation.
                                    var tmsg = "Таймаут при очікуванні операції переміщення банкнот.";
                                    Logger.Info(tmsg);
                                    kioskCommand.ErrorMessage = kioskCommand.ErrorMessage + tmsg + Environment.NewLine;
                                    isError = true;
                                    validator.SmartEmptied -= Validator_BillsMoved;
                                    validator.Disabled -= Validator_Disabled;
                                    validator.ErrorDuringPayout -= Validator_ErrorDuringPayout;
                                    validator.Failure -= Validator_Failure;
                                    ValidatorFloated.Set();
                                    PaymentsReceiver.EndBillMoving();
                                }
                            }
                            else
                            {
                                command.ErrorMessage += textError + Environment.NewLine;
                                isError = true;
                            }
                        }
                        else
                        {
                            var msg = "Неможливо перемістити банкноти в касету так як модуль видачі пустий.";
                            Logger.Info(msg);
                            command.ErrorMessage += msg + Environment.NewLine;
                            isError = true;
                        }
                    }
                    else
                    {
                        var msg = "Неможливо перемістити банкноти в касету так як касета повна.";
                        Logger.Info(msg);
                        command.ErrorMessage += msg + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    isError = true;
                    var msg = "Валідатор не підтримує видачу.";
                    Logger.Info(msg);
                    command.ErrorMessage += msg + Environment.NewLine;
                }

                // On success the accumulated report is built from the last payout data, one line
                // per denomination; for example, Denomination 100 and BillsCount 5 give "100
                // <currency> - 5 шт.".
                if (isError)
                    command.ExecutedSuccess = false;
                else if (PaymentsReceiver.LastCashboxPayoutOperationData.Any())
                {
                    foreach (var payoutData in PaymentsReceiver.LastCashboxPayoutOperationData)
                    {
                        command.ErrorMessage += $"{payoutData.Denomination} {payoutData.Currency} - {payoutData.BillsCount} шт." + Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the device calls, marks the command failed and
                // adds the exception text to the message.
                Logger.Error(ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage += ex.Message;
                }
            }
            finally
            {
                // Runs on every path. Only the SmartEmptied subscription is removed here; the
                // other three are removed by EndMove or by the timeout branch.
                if (validator != null)
                {
                    validator.SmartEmptied -= Validator_BillsMoved;
                }
                // Leaves ValidatorFloated signalled whatever path was taken, so a later WaitOne
                // does not depend on this run's outcome.
                ValidatorFloated.Set();
            }
            Logger.InfoFormat("Виконання команди на звантаження банкнот з видачі в стекер завершено.");
            // The status is reported once, after logging, whether the move succeeded or failed.
            SetCommandStatus(client);
        }

        /// <summary>
        /// Failure, payout error, disable and bills-moved events all go to EndMove, so whichever
        /// fires first ends the wait in MoveBillsFromPayoutToStacker.
        /// </summary>
        private void Validator_Failure(object sender, Interfaces.CashValidator.Events.FailureEventArgs e)
        {
            EndMove();
        }

        private void Validator_ErrorDuringPayout(object sender, Interfaces.CashValidator.Events.ErrorDuringPayoutEventArgs e)
        {
            EndMove();
        }

        private void Validator_Disabled(object sender, EventArgs e)
        {
            EndMove();
        }

        private void Validator_BillsMoved(object sender, Interfaces.CashValidator.Events.DispensingBillEventArgs e)
        {
            EndMove();
        }

        /// <summary>
        /// Logs what was moved, removes all four handlers so later validator events do not call it
        /// again, then releases the waiting thread and closes the move operation.
        /// </summary>
        private void EndMove()
        {
            Logger.Info("Переміщення банкнот завершено.");
            var validator = PaymentsReceiver?.Validator;
            if (validator != null)
            {
                // The total is the sum of Denomination × BillsCount; for 2 notes of 200 and 3 of
                // 50 it logs 550. The currency comes from the first entry and is empty when there
                // is no data.
                var data = validator.CashboxPayoutOperationData();
                foreach (var payoutData in data)
                {
                    Logger.Info($"{payoutData.Denomination} {payoutData.Currency} - {payoutData.BillsCount} шт.");
                }
                Logger.Info($"Загальна сума переміщення {data.Sum(x => x.Denomination * x.BillsCount)} {data.FirstOrDefault()?.Currency}");
                validator.SmartEmptied -= Validator_BillsMoved;
                validator.Disabled -= Validator_Disabled;
                validator.ErrorDuringPayout -= Validator_ErrorDuringPayout;
                validator.Failure -= Validator_Failure;
            }
            // Setting the event lets the WaitOne in MoveBillsFromPayoutToStacker return true, so
            // the timeout branch is skipped.
            ValidatorFloated.Set();
            PaymentsReceiver.EndBillMoving();
        }



        /// <summary>
        /// Runs a POS terminal settlement, optionally for a single merchant, and reports "OK" or
        /// the terminal's error text.
        /// </summary>
        private void PosSettlement(IUpdatesService client, KioskCommand kioskCommand)
        {
            Logger.InfoFormat("PosSettlement... Обьем трафика до начала операции: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);
            // Stays null when RawArgs is empty or has no PosMerchantId key; the null is passed on
            // to Settlement unchanged.
            byte? merchantId = default;
            if (!string.IsNullOrEmpty(kioskCommand.RawArgs))
            {
                var arguments = new KioskArguments(kioskCommand.RawArgs);
                // The PosMerchantId value is converted to a nullable byte, so its range is 0–255.
                merchantId = arguments["PosMerchantId"]?.ToNullableByte();
            }

            try
            {
                var result = PosSettlementInner(command, merchantId);
                kioskCommand.ExecutedSuccess = result.Result;
                // The device's ErrorMessage is used only on failure; success always reports the
                // literal "OK".
                kioskCommand.ErrorMessage = result.Result ? "OK" : result.ErrorMessage;
            }
            catch (Exception err)
            {
                // Covers the disabled-terminal exception from PosSettlementInner as well as device
                // errors, so the status is still sent at the end.
                Logger.Error(err);
                kioskCommand.ExecutedSuccess = false;
                kioskCommand.ErrorMessage = err.Message;
            }

            SetCommandStatus(client);
            Logger.Info("PosSettlement команда выполнена");
        }

        /// <summary>
        /// Throws when the POS terminal is disabled in settings. Otherwise it resolves a settlement
        /// manager, runs Settlement and disposes the manager when it returns or throws.
        /// </summary>
        private Interfaces.PosTerminal.Models.SettlementOperationResult PosSettlementInner(KioskCommand executingCommand, byte? merchantId)
        {
            if (!Settings.DeviceSettings.UsePosTerminal)
            {
                throw new InvalidOperationException("POS терминал не активирован (Settings.DeviceSettings.UsePosTerminal = false). Проводить сверку нельзя");
            }

            using (var device = Utilities.DependencyManager.Resolve<Interfaces.PosTerminal.IPosSettlementManager>())
            {
                return device.Settlement(merchantId);
            }
        }

        /// <summary>
        /// Locks the firewall down to block-by-default and then adds allow rules. It uses the
        /// Windows Firewall COM policy when FirewallHelper.IsNotXP is true, and the ipfw tool
        /// otherwise.
        /// </summary>
        private void EnableFirewall(IUpdatesService client, KioskCommand kioskCommand)
        {
            try
            {
                Logger.InfoFormat("Выполнение команды на включение Firewall");
                if (FirewallHelper.IsNotXP)
                {
                    // Creates the Windows Firewall policy object through its COM ProgID; only the
                    // Public and Private profiles are changed below.
                    var firewallPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                    var firewallEnabledPublic = firewallPolicy2.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);
                    var firewallEnabledPrivate = firewallPolicy2.get_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE);
                    // Records the state before the change, so the log shows what was overwritten.
                    Logger.InfoFormat(string.Format("Текущее значение Firewall Public Profile = {0}, Private Profile = {1}", firewallEnabledPublic, firewallEnabledPrivate));

                    //Включаем Firewall
                    firewallPolicy2.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, true);
                    firewallPolicy2.set_FirewallEnabled(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, true);

                    //Блокируем входящие соединения в текущих профилях
                    firewallPolicy2.set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, true);
                    // Blocking all inbound traffic and setting the default outbound and inbound
                    // actions to Block come before ApplyRules, so after this point only explicitly
                    // allowed traffic passes.
                    firewallPolicy2.set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, true);

                    //Блокируем исходящие соединения по умолчанию
                    firewallPolicy2.set_DefaultOutboundAction(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, NET_FW_ACTION_.NET_FW_ACTION_BLOCK);
                    firewallPolicy2.set_DefaultOutboundAction(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, NET_FW_ACTION_.NET_FW_ACTION_BLOCK);

                    firewallPolicy2.set_DefaultInboundAction(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC, NET_FW_ACTION_.NET_FW_ACTION_BLOCK);
                    firewallPolicy2.set_DefaultInboundAction(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE, NET_FW_ACTION_.NET_FW_ACTION_BLOCK);

                    // Adds the fixed allow rules and then the rules fetched from the server. A
                    // failure to fetch the rules throws into the catch below, with the block
                    // settings already applied.
                    ApplyRules(client);
                }
                else
                {
                    ApplyRulesXp(client);
                }

                // When the command field is null, no status is sent, neither here nor in the
                // catch.
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }

                Logger.InfoFormat("Firewall успешно включен.");
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace; the same text becomes the
                // command's error message.
                Logger.Error(ex.Message);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Rebuilds the ipfw rule set from scratch. It flushes the rules, allows loopback traffic,
        /// lets dynamic states match first, adds fixed and server-supplied allow rules, and ends
        /// with a deny-all rule.
        /// </summary>
        private void ApplyRulesXp(IUpdatesService client)
        {
            // The flush runs first, so rules from earlier runs do not stay in place. The rules are
            // added in order, and "keep-state" rules create the dynamic entries that check-state
            // matches early.
            Logger.InfoFormat(string.Format("Включение правил Windows XP"));

            //Очистка всех правил
            RunProcessElevated("ipfw", "-q -f flush");

            //Разрешение работы на интерфейсе Loopback
            RunProcessElevated("ipfw", "add 100 pass all from any to any via lo*");

            //Всегда проверять динамические правила перед другими
            RunProcessElevated("ipfw", "add check-state");

            //DNS и ограниченное время установления соединения
            RunProcessElevated("ipfw", "add allow all from me to 203.0.113.10 keep-state");
            RunProcessElevated("ipfw", "add allow all from me to 203.0.113.11 keep-state");
            RunProcessElevated("ipfw", "add allow all from me to 203.0.113.14 keep-state");
            RunProcessElevated("ipfw", "add allow all from me to 203.0.113.38 keep-state");
            // Outgoing DNS to any server on UDP port 53; keep-state lets the replies back in.
            RunProcessElevated("ipfw", "add allow udp from me to any dst-port 53 keep-state");

            ////Для работы DHCP
            RunProcessElevated("ipfw", "add allow udp from any 68 to any dst-port 67 out keep-state");
            // The outgoing rule matches client port 68 to server port 67, and the second rule
            // admits any inbound UDP from source port 67.
            RunProcessElevated("ipfw", "add allow udp from any 67 to any in keep-state");

            ////Для работы почты
            RunProcessElevated("ipfw", "add allow tcp from me to any 25 out keep-state setup");
            // "setup" matches only connection-opening TCP packets, so outgoing mail connections on
            // ports 25 and 587 can be started from this host while the rest of the exchange is
            // carried by the dynamic state.
            RunProcessElevated("ipfw", "add allow tcp from me to any 587 out keep-state setup");

            ////Для входящих соединений с сервера Zabbix на порт закрытый Windows Firewall
            RunProcessElevated("ipfw", "add allow all from 203.0.113.69 to any 10050 in keep-state setup");
            // One fixed monitoring host may connect in on port 10050, and this host may connect
            // out to it on port 10051.
            RunProcessElevated("ipfw", "add allow all from me to 203.0.113.69 10051 out keep-state setup");

            //Если задан адрес POS устройства разрешаем соединить с этом устройством
            if (!string.IsNullOrEmpty(Settings.DeviceSettings.PosIpAddress)
                && System.Net.IPAddress.TryParse(Settings.DeviceSettings.PosIpAddress, out _))
            {
                // Added only when the setting parses as an IP address, so a malformed value never
                // reaches the ipfw command line.
                RunProcessElevated("ipfw", "add allow all from me to " + Settings.DeviceSettings.PosIpAddress + " keep-state");
            }

            // The deny-all rule at 65534 is placed in finally so it is added even when fetching or
            // applying the server rules throws; the exception still reaches EnableFirewall.
            try
            {
                //Загружаем и включаем правила с сервера
                FirewallHelper.ApplyInOutRulesXp(GetRulesFromServer(client));
            }
            finally
            {
                ////Блокировка всего остального
                RunProcessElevated("ipfw", "add 65534 deny all from any to any");
            }
        }

        /// <summary>
        /// Adds the fixed allow rules, an optional POS rule and the server-supplied rules through
        /// FirewallHelper. Despite the helper's name, each rule's action here is Allow.
        /// </summary>
        private void ApplyRules(IUpdatesService client)
        {
            // The arguments passed to the helper are name, protocol, action, direction, remote
            // address and port; the last argument is null for every rule here.
            Logger.InfoFormat(string.Format("Включение правил"));
            //Разрешаем входящие и исходящие соединения с серверами        

            FirewallHelper.AddOrUpdateFirewallRules(new[]
            {
                FirewallHelper.CreateFirewallOutBlockRule("Plat-Allow", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, "203.0.113.10", null, null),
                FirewallHelper.CreateFirewallOutBlockRule("Plat2-Allow", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, "203.0.113.11", null, null),
                FirewallHelper.CreateFirewallOutBlockRule("PlatMail-Allow", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, "203.0.113.14", null, null),
                FirewallHelper.CreateFirewallOutBlockRule("PlatReserve-Allow", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, "203.0.113.38", null, null),
                //Разрешаем DNS
                FirewallHelper.CreateFirewallOutBlockRule("UDP_DNS", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, null, "53", null),
                //Разрешение отправки почты 
                FirewallHelper.CreateFirewallOutBlockRule("OpenPort587", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, null, "587", null),
                FirewallHelper.CreateFirewallOutBlockRule("OpenPort25", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, null, "25", null),
                //Разрешение входящих соединений с сервера Zabbix
                FirewallHelper.CreateFirewallOutBlockRule("ZabbixServerIn", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, "203.0.113.69", null, null),
                FirewallHelper.CreateFirewallOutBlockRule("ZabbixServerOut", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                    NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, "203.0.113.69", null, null),
            });

            //Если задан адрес POS устройства разрешаем соединить с этом устройством
            if (!string.IsNullOrEmpty(Settings.DeviceSettings.PosIpAddress))
            {
                // Here only emptiness is checked, so the setting is passed to the rule as the
                // remote address without parsing.
                FirewallHelper.AddOrUpdateFirewallRules(new[]
                {
                    FirewallHelper.CreateFirewallOutBlockRule("POS-Allow", NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_ANY, NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                        NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT, Settings.DeviceSettings.PosIpAddress, null, null),
                });
            }

            Logger.InfoFormat("Отримання і yвімкнення правил з сервера.");
            // The fixed server rules above are added before this request, which relies on outbound
            // traffic being allowed.
            FirewallHelper.AddOrUpdateFirewallRules(FirewallHelper.GetAllowInOutRules(GetRulesFromServer(client)));
        }

        /// <summary>
        /// Fetches the firewall rules from the updates service. Any failure is logged and rethrown
        /// as a new Exception that keeps the original message but not the original exception
        /// object.
        /// </summary>
        public List<FirewallRule> GetRulesFromServer(IUpdatesService client)
        {
            try
            {
                Logger.Info("Отримання правил Firewall з сервера...");
                return client.GetFirewallRules();
            }
            catch (Exception ex)
            {
                var message = "Не вдалося отримати правила Firewall з сервера.\n" + ex.Message;
                Logger.Error(message, ex);
                throw new Exception(message);
            }
            finally
            {
                // Logged on both success and failure.
                Logger.Info("Отримання правил Firewall з сервера завершено.");
            }
        }

        /// <summary>
        /// Starts a process through the shell, elevated where possible. It waits at most 100 ms and
        /// neither reads the exit code nor rethrows errors, so callers get no failure signal.
        /// </summary>
        private void RunProcessElevated(string process, string arguments)
        {

            try
            {
                // UseShellExecute must be true for the "runas" verb set below to take effect; the
                // window is hidden.
                var proc = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = true,
                        FileName = process,
                        Arguments = arguments,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    }
                };

                using (proc)
                {
                    // Windows versions with major version 6 or higher support elevation through
                    // the "runas" verb; older ones start the process without it.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        proc.StartInfo.Verb = "runas";
                    }

                    proc.Start();
                    // The Process object is disposed right after this short wait, and the child
                    // process may still be running.
                    proc.WaitForExit(100);
                }
            }
            catch (Exception ex)
            {
                // Start failures, such as a missing executable or a declined elevation prompt, end
                // here and are only logged.
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Requests a new terminal certificate and installs it. It then changes the database
        /// password, regenerates the payment signing keys and restarts the dispatcher. If the
        /// server returns no certificate, nothing further happens and no status is sent.
        /// </summary>
        public void RegenerateKioskCertificate(IUpdatesService client, KioskCommand executingCommand)
        {
            Logger.InfoFormat("Генеарція нового сертифікату терміналу... Об'єм трафіку до початку операції: {0}", ConnectionManager.CurrentInterfaceTrafficUsage);

            // Resolved before the try, so a resolution failure here is not caught below.
            var eventManager = Utilities.DependencyManager.Resolve<Interfaces.DB.IDBEventManager>();
            var validator = Utilities.DependencyManager.Resolve<Interfaces.PaymentReceiver.IPaymentsReceiver>().Validator;
            var dbManager = Utilities.DependencyManager.Resolve<Interfaces.DB.IDBManager>();
            var certificate = Utilities.DependencyManager.Resolve<Interfaces.Certificates.ICertificateManager>();

            try
            {
                var arguments = new KioskArguments(executingCommand.RawArgs);
                // The user_id value is written to the event log below; the parameterless overload
                // passes -1.
                var userId = arguments["user_id"].ToInt();

                // Получаем id терминала:
                var kioskId = Certificates.GetTerminalID();
                // -1 from GetTerminalID means the ID could not be obtained; the command fails
                // before any request is made.
                if (kioskId == -1)
                {
                    var msg = string.Format("Генерація нового сертифікату неможлива, не вдадалось отримати kioskId({0}).", kioskId);
                    Logger.InfoFormat(msg);
                    if (command != null)
                    {
                        command.ErrorMessage = msg;
                        command.ExecutedSuccess = false;
                        SetCommandStatus(client);
                    }

                    return;
                }

                // Извлекаем некоторую информацию о железе терминала для запроса на новый сертификат:
                var certificateSerial = Certificates.Current.SerialNumber;
                var windowsSerial = Win32Helper.WindowsProductKey;
                // Missing serial numbers become empty strings, and the values are trimmed before
                // being sent with the request.
                var HddSerialNumber = (WmiQuery.GetHddSerialNumber ?? string.Empty).Trim();
                // The bill validator is optional here; without one, the serial number is sent as
                // an empty string.
                var billAcceptorSerialNumber = (validator?.SerialNumber ?? string.Empty).Trim();

                // Генерим CSR для запроса сертификата:
                var csr = Garvifen.Terminal.Modules.CertificateSigningRequest.CertificateSigningRequestHelper.GenerateCSR(kioskId);

                var certificateGenerationArgs = new CertificateGenerationArgs
                {
                    KioskID = kioskId,
                    UserID = userId,
                    CertificateSerial = certificateSerial,
                    WindowsSerial = windowsSerial,
                    BillAcceptorSerialNumber = billAcceptorSerialNumber,
                    HddSerialNumber = HddSerialNumber,
                    CsrPem = csr.CsrPem,
                };

                // The CSR keeps its private key locally, and only CsrPem is sent. The returned
                // certificate is joined with that key below.
                var certBytes = client.GenerateCertificate(certificateGenerationArgs);

                if (certBytes != null)
                {
                    // The kiosk ID, as text, is the password used both to build the PFX and to
                    // import it.
                    var passwordPrivateKey = kioskId.ToString();
                    var cert = Certificates.ImportFromPFX(Garvifen.Terminal.Modules.CertificateSigningRequest.CertificateSigningRequestHelper.AddPrivateKeyToCertificate(certBytes,
                        (string)passwordPrivateKey, csr), passwordPrivateKey);

                    // From here on the status is reported through the client held by
                    // ConnectionManager, not the one passed in.
                    client = ConnectionManager.UpdatesService;

                    // The previous certificate serial is added to the log text only when it is not
                    // empty.
                    eventManager.AddToEventLog(Interfaces.Event.EventSource.Terminal, Interfaces.Event.EventCode.RegenerateTerminalCertificate_Terminal_710,
                        $"Користувач: userId = {userId}.{(String.IsNullOrEmpty(certificateSerial) ? String.Empty : (" Попередній номер сертифікату: " + certificateSerial))}");

                    try
                    {
                        // The database password is changed with the new certificate. If that step
                        // throws SqliteCryptoExeption, the database is recreated instead; other
                        // exceptions go to the outer catch.
                        dbManager.ChangePassword(cert);
                        eventManager.AddToEventLog(Interfaces.Event.EventSource.Database, Interfaces.Event.EventCode.RegenerateKioskPassword_Success_Terminal_804, null);
                    }
                    catch (Interfaces.Exceptions.SqliteCryptoExeption ex)
                    {
                        Logger.Error(ex, ex);
                        eventManager.AddToEventLog(Interfaces.Event.EventSource.Database, Interfaces.Event.EventCode.RegenerateKioskPassword_FatalError_SQlite_database__802, "БД буде перестворено.");
                        dbManager.Recreate();
                    }

                    try
                    {
                        // Old signing keys are cleared before new ones are created from the
                        // certificate. A failure here is only logged, and regeneration still
                        // counts as successful.
                        certificate.ClearSignKeys();
                        certificate.GenerateNewKeys(cert);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Помилка під час генерації ключів підпису платежів.\n" + ex.Message, ex);
                    }

                    Logger.Info("Генерація нового сертифікату завершена.");
                    if (command != null)
                    {
                        command.ExecutedSuccess = true;
                        SetCommandStatus(client);
                    }

                    // The restart comes after the success status is sent.
                    DispatcherController.ShutdownDispatcher(ExitReason.Restart, true);
                }
            }
            catch (Exception error)
            {
                // Any failure before the restart, including one in the certificate request or
                // import, reports the exception message.
                Logger.Error(error);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = error.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Regenerates the certificate with no server command behind it: it uses
        /// ConnectionManager's client and a synthetic command with user_id -1.
        /// </summary>
        public void RegenerateKioskCertificate()
        {
            var client = ConnectionManager.UpdatesService;
            RegenerateKioskCertificate(
                client,
                new KioskCommand { RawArgs = "user_id=-1;" });
        }

        /// <summary>
        /// Searches for printers again, then closes, reopens and initializes each one that is
        /// currently open. Null or closed printers are left untouched.
        /// </summary>
        private void ReinitializePrinters(IUpdatesService client)
        {
            try
            {
                PaymentsReceiver.AutoSearchPrinters();
                var printers = PaymentsReceiver.Printers;
                // Count() is evaluated on every loop pass, and printers is indexed directly, so
                // the collection must support an indexer.
                for (int i = 0; i < printers.Count(); i++)
                {
                    if (printers[i] != null && printers[i].IsOpen)
                    {
                        printers[i].Close();
                        printers[i].Open();
                        printers[i].Init();
                    }
                }

                // As in the other handlers, no status is sent when the command field is null.
                if (command != null)
                {
                    command.ExecutedSuccess = true;
                    SetCommandStatus(client);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                    SetCommandStatus(client);
                }
            }
        }

        /// <summary>
        /// Sends a JSON list of AT commands to the first modem found. Each command's result is
        /// appended to the shared command's message, and the loop stops early on cancellation or,
        /// if configured, on the first failure.
        /// </summary>
        private void RunATCommand(IUpdatesService client, KioskCommand executingCommand)
        {
            Logger.Info("Виконання AT команди...");
            try
            {
                if (!string.IsNullOrEmpty(executingCommand.RawArgs))
                {
                    // Invalid JSON throws here and is reported through the general catch; a null
                    // result or an empty command list goes to the "empty arguments" branch.
                    var runCommand = JsonConvert.DeserializeObject<RunATCommands>(executingCommand.RawArgs);
                    if (runCommand?.Commands?.Any() == true)
                    {
                        // Only the first modem is used, even when several are present.
                        var modem = ConnectionManager.Modems?.FirstOrDefault();
                        if (modem != null)
                        {
                            var token = CommandCancellationToken;
                            var cancelled = false;
                            // All commands are sent inside one SafeRunCommand call, and the
                            // cancelled flag is read after that call returns.
                            modem.SafeRunCommand((md) =>
                            {
                                // Inside the lambda, `command` is the loop variable, so the shared
                                // command field is reached as this.command below.
                                foreach (var command in runCommand.Commands)
                                {
                                    // Cancellation is checked before each command; commands
                                    // already sent are not undone.
                                    if (token.IsCancellationRequested)
                                    {
                                        cancelled = true;
                                        break;
                                    }
                                    try
                                    {
                                        // When a command has no timeout of its own,
                                        // MinErrorPingFrequency is the value logged.
                                        Logger.Info($"Відправка АТ команди ({command.Command}), timeout: {command.Timeout ?? MinErrorPingFrequency}");
                                        string commandResult;
                                        var commandResultSucceded = md.SendCommand(command, out commandResult);
                                        if (commandResultSucceded)
                                        {
                                            Logger.Info($"Відправка АТ команда виконана успішно результат: {commandResult}.");
                                        }
                                        else
                                        {
                                            Logger.Info($"Відправка АТ команди не успішна результат: {commandResult}.");
                                        }
                                        // The result is appended whether the command succeeded or
                                        // not, so ErrorMessage holds the full transcript.
                                        this.command.ErrorMessage += $"{commandResult}{Environment.NewLine}";
                                        // A failed command stops the rest only when
                                        // StopСommandExecutionAfterAnError is set; an exception
                                        // from one command is logged and the loop moves on to the
                                        // next.
                                        if (!commandResultSucceded && runCommand.StopСommandExecutionAfterAnError)
                                        {
                                            Logger.Info("Відправка АТ команди не успішна, зупиняємо відправки решти команд по ознаці StopСommandExecutionAfterAnError.");
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(ex);
                                    }
                                }
                            });
                            if (cancelled)
                            {
                                // Thrown outside the lambda, so it reaches the catch below and is
                                // rethrown to the caller.
                                throw new OperationCanceledException("Виконання АТ команд скасовано");
                            }
                        }
                        else
                        {
                            command.ErrorMessage = "На терміналі не знайдено модемів.";
                        }
                    }
                    else
                    {
                        command.ErrorMessage = "Пусті аргументи команди після десеріалізації.";
                        Logger.Info(command.ErrorMessage);
                    }
                }
                else
                {
                    command.ErrorMessage = "Не задано аргументи команди.";
                    Logger.Info(command.ErrorMessage);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation skips SetCommandStatus, so no status is reported from here for a
                // cancelled run.
                throw;
            }
            catch (Exception ex)
            {
                // Other errors replace the accumulated transcript with the exception message.
                Logger.Error(ex);
                if (command != null)
                {
                    command.ExecutedSuccess = false;
                    command.ErrorMessage = ex.Message;
                }
            }

            Logger.Info("Виконання AT команди завершено.");
            // Reached on every path except cancellation, including the no-modem and empty-argument
            // cases. In those cases ExecutedSuccess is not changed here.
            SetCommandStatus(client);

        }
    }
}
