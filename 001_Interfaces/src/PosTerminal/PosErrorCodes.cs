using Interfaces.PosTerminal.Enums;
using System;
using System.Linq;

namespace Interfaces.PosTerminal
{
    /// <summary>
    /// Maps card terminal error codes to internal error uids. Where a code has more than one uid,
    /// the card issuer picks between them.
    /// </summary>
    public static class PosErrorCodes
    {
        /// <summary>
        /// Maps to uid 1998 through its table entry. Callers that pass it never get the 2008 given
        /// to unlisted codes.
        /// </summary>
        public const int NotConnectedError = 999;
        /// <summary>
        /// Maps to uid 1999, which differs from the 2008 returned for codes that are not in the
        /// table.
        /// </summary>
        public const int GeneralError = 1000;

        /// <summary>
        /// Matching is exact and ignores case: "visa" and "mastercard" match, but "VISA DEBIT", an
        /// empty string or null all give Other.
        /// </summary>
        private static CardIssuer ToCardIssuer(this string text)
        {
            // Null is handled here, so callers may pass a null issuer name and get Other back.
            if (string.IsNullOrEmpty(text))
                return CardIssuer.Other;

            if (text.Equals("VISA", StringComparison.OrdinalIgnoreCase))
                return CardIssuer.Visa;

            if (text.Equals("MasterCard", StringComparison.OrdinalIgnoreCase))
                return CardIssuer.MasterCard;

            return CardIssuer.Other;
        }

        /// <summary>
        /// Each key may appear only once. A duplicate makes the static initializer throw, and the
        /// class then fails on its first use. Keys such as 01 and 1 are the same int, so they count
        /// as duplicates. Every list needs at least one value, because the lookup falls back to the
        /// list's first value. For lists with several values, their order decides that fallback.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IssuerDependentValue>> PosErrorCodesToUidDictionary = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<IssuerDependentValue>>
        {
            {NotConnectedError, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(1998)}}, //ssp - прерывание выполнения операции пользователем (нет связи с терминалом при оплате или отмене оплаты)
            {GeneralError, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(1999)}}, //Неизвестная ошибка
            {1001, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2000)}}, //Ошибка конфигурации ssp
            {1002, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2001)}}, //ssp - внутренняя ошибка
            {1003, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2002)}}, //ssp - формат данных от терминала не корректный
            {1004, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2003)}}, //ssp - некорректный формат данных в запросе
            {1005, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2004)}}, //ssp - ошибка получения заказа
            {1006, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2005)}}, //ssp - ошибка передачи трансакции ЭПС
            {1007, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2006)}}, //ssp - Невозможно отменить как возврат
            {1008, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2007)}}, //ssp - повторная попытка выполнения операции

            {85, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2009)}}, //Verifone - дополнительные данные не верны
            {01, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2010)}}, //Verifone - порт не может быть открыт
            {02, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2011)}}, //Verifone - ошибка конфигурации терминала
            {03, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2012)}}, //Verifone - установка COM порта неизвестна
            {04, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2013)}}, //Verifone - COM порт уже иcпользуется
            {05, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2014)}}, //Verifone - ошибка открытия COM порта
            {06, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2015)}}, //Verifone - ошибка опроса устройства
            {07, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2016)}}, //Verifone - ошибка в уведомление о состоянии Pinpad
            {08, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2017)}}, //Verifone - запрос на прерывания ttyi::send данных
            {12, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2018)}}, //Verifone - карта имеет неактивный регион
            {13, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2019)}}, //Verifone - чип карта удалена преждевременно
            {14, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2020)}}, //Verifone - операция не успешна (дебетовая)
            {15, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2021)}}, //Verifone - ошибка удаленного сервера
            {17, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2022)}}, //Verifone - ошибка операции отмены
            {20, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2022)}}, //Verifone - не точный возврат
            {21, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2023)}}, //Verifone - начальный ключ не загружен
            {28, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2024)}}, //Verifone - нет ответа отменить возврат
            {30, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2025)}}, //Verifone - ошибка в передаче данных
            {31, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2026)}}, //Verifone - плохая карта больше не поддерживается
            {32, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2027)}}, //Verifone - ошибка в обработке AMEX карт
            {33, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2028)}}, //Verifone - ошибка в авторизационном коде
            {36, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2029)}}, //Verifone - ошибка прав доступа на устройство или желание прервать
            {37, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2030)}}, //Verifone - ошибка получения параметров терминала
            {38, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2031)}}, //Verifone - ошибка получения параметров терминала для карт
            {39, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2032)}}, //Verifone - ошибка получения параметров PLUG 'n pay
            {41, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2033)}}, //Verifone - нажата красная кнопка во время обработки
            {43, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2034)}}, //Verifone - ошибка связи с внешним PC
            {51, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2035)}}, //Verifone - ошибка в загрузке и открытии файла операционной системы
            {52, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2036)}}, //Verifone - ошибка в записи файла операционной системы
            {53, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2037)}}, //Verifone - ошибка в запросе состояния PinPad(операционная система)
            {54, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2038)}}, //Verifone - ошибка загрузки при промежуточном файле которые могут обрабатываться
            {55, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2039)}}, //Verifone - при обработке операционной системы максимальный размер выбора по процессу загрузки
            {57, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2040)}}, //Verifone - ошибка триггера во время загрузки транзакции
            {58, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2041)}}, //Verifone - упночтенный PinPad во время загрузки транзакции
            {61, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2042)}}, //Verifone - ошибка в поведении чип карты невыполнением транзакции
            {62, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2043)}}, //Verifone - информация о чип карте не отработана должным образом
            {64, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2044)}}, //Verifone - невыполненная транзакция отмены. в настоящий момент открыт EMV
            {65, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2045)}}, //Verifone - неизвестная ошибка чип карты
            {66, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2046)}}, //Verifone - не поддерживаемая функция в автоматическом режиме выполнения транзакции
            {67, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2047)}}, //Verifone - ошибка в выполнении операции
            {68, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2048)}}, //Verifone - невозможно или нельзя отменить EBT транзакцию
            {75, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2049)}}, //Verifone - невыполнимая операция по причине непоступления данных из основного процесса
            {76,
                new System.Collections.Generic.List<IssuerDependentValue>
                {
                    new IssuerDependentValue(2050, CardIssuer.Visa),
                    new IssuerDependentValue(2051, CardIssuer.MasterCard)
                }
            }, //VERIFONE - обработчик карты не смог соединиться с PinPad
            {77, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2052)}}, //VERIFONE - ошибка конфигурации обработчиков карт
            {78, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2053)}}, //Verifone - ошибка в EFT клиенте
            {79, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2054)}}, //Verifone - отмена не выполнима в настоящее время
            {80, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2055)}}, //Verifone - не верные тип назначения и формат операции
            {81,
                new System.Collections.Generic.List<IssuerDependentValue>
                {
                    new IssuerDependentValue(2056, CardIssuer.MasterCard),
                    new IssuerDependentValue(2057, CardIssuer.Visa)
                }
            }, //Verifone - ошибка платежной системы
            {82,
                new System.Collections.Generic.List<IssuerDependentValue>
                {
                    new IssuerDependentValue(2058, CardIssuer.MasterCard),
                    new IssuerDependentValue(2059, CardIssuer.Visa),
                    new IssuerDependentValue(2060, CardIssuer.Other)
                }
            }, //Verifone - ошибка отмены платежной системы
            {83, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2061)}}, //Verifone - не удалось найти детальные данные о вызове
            {86, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2062)}}, //Verifone - контрольная сумма файла операционной системы не сошлась ( ошибка чексуммы )
            {88, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2063)}}, //Verifone - операция не выполнена. Файл с операционной системой на устройстве поврежден.
            {89, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2064)}}, //Verifone - попытки загрузки файла операционной системы исчерпаны
            {91, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2065)}}, //Verifone - задана не верная команда
            {92, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2066)}}, //Verifone - процесс ПО не запущен на устройстве
            {93, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2067)}}, //Verifone - терминал не в синхронном режиме
            {94, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2068)}}, //Verifone - ошибка открытия файла при загрузке файла операционной системы.
            {96, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2069)}}, //Verifone - нужно обновление операционной системы для включения транзакции
            {119, new System.Collections.Generic.List<IssuerDependentValue>{new IssuerDependentValue(2070)}} //Verifone - транзакция не найдена
        };

        /// <summary>
        /// A code missing from the table gives 2008. Otherwise the value whose issuer matches
        /// issuerName wins, and if none matches, the first value in the list is used. For example,
        /// (81, "visa") gives 2057. (81, "Maestro") becomes Other, and 81 has no Other entry, so it
        /// gives 2056. (82, null) gives 2060. (42, anything) gives 2008.
        /// </summary>
        public static int GetErrorCodeUid(int errorCode, string issuerName)
        {
            // 2008 appears in no entry, so an unlisted code stays distinct from GeneralError's
            // 1999.
            if (!PosErrorCodesToUidDictionary.ContainsKey(errorCode))
                return 2008; //Неизвестная ошибка

            var issuerDependentValues = PosErrorCodesToUidDictionary[errorCode];
            // Only a null list stored in the table reaches this throw. An empty list passes this
            // check and then fails at First().
            if (issuerDependentValues == null)
                throw new Exception($"Неправильная настройка коллекции. По ключу {errorCode} отсутствует значение");

            // FirstOrDefault returns null when no issuer matches, and that triggers the fallback
            // to the first value. For a one-value list the result is that value, whatever the
            // issuer.
            var issuerDependentValue = issuerDependentValues.FirstOrDefault(v => v.CardIssuer.Equals(issuerName.ToCardIssuer())) ??
                                       issuerDependentValues.First();
            return issuerDependentValue.Uid;
        }
    }
}
