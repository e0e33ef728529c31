/*
 * Copies the Bigmir news, weather and currency-rate lists between the local SQLite database and
 * business objects. Each Update method takes the shared _locker and opens one transaction. It
 * first deletes every row of its table, then inserts the given items, and finally hands the
 * transaction to CheckAndCommit. The matching getters read the whole table with SELECT * and map
 * each row back to an object by column name. Only the news and weather tables have an Update
 * method here; currency rates are only read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Garvifen.BusinessObjects.Bigmir;
using Garvifen.Terminal.Modules.Helper;

namespace Garvifen.Terminal.Modules
{
    // ReSharper disable once InconsistentNaming
    internal partial class TerminalDbLayer
    {
        /// <summary>
        /// Reads every row of BIGMIR_NEWS but returns only the news texts, in reader order. The
        /// category is read into each BigmirNews and then dropped by the projection below.
        /// </summary>
        public List<string> News
        {
            get
            {
                var newsList = new List<BigmirNews>();

                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM BIGMIR_NEWS", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // An empty table skips the loop and yields an empty list, never null.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // GetString is used rather than SafeValue, so these two columns
                                // are expected to hold text. UpdateNews keeps this true by writing
                                // an empty string in place of null.
                                var news = new BigmirNews()
                                {
                                    CategoryName = reader.GetString(reader.GetOrdinal("news_category")),
                                    NewsText = reader.GetString(reader.GetOrdinal("news_text")),
                                };

                                newsList.Add(news);
                            }
                        }
                    }
                }

                // The list is sized to the row count, then filled with the NewsText of each item,
                // keeping the row order.
                var resultList = new List<string>(newsList.Count);
                resultList.AddRange(newsList.Select(item => item.NewsText));
                return resultList;
            }
        }

        /// <summary>
        /// Replaces the whole news table with the given list. Passing null changes nothing, while
        /// an empty list leaves the table empty.
        /// </summary>
        public void UpdateNews(IList<BigmirNews> news)
        {
            lock (_locker)
            {
                // The null check sits inside the lock, so a null call still waits for any other
                // holder of _locker before it returns.
                if (news == null)
                {
                    return;
                }

                // The delete and all inserts share this transaction. If an insert throws, the
                // using block disposes the uncommitted transaction before CheckAndCommit is
                // reached, and the old rows stay.
                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    // Every existing row is removed first, so the items passed in become the full
                    // contents of the table rather than an addition to it.
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM BIGMIR_NEWS", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    foreach (BigmirNews data in news)
                    {
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO BIGMIR_NEWS (news_category, news_text) VALUES (@news_category, @news_text)", Connection, transaction))
                        {
                            command.Parameters.Add("@news_category", DbType.String);
                            // Null or empty text is stored as an empty string so that the
                            // GetString reads in the News getter get a string back.
                            command.Parameters["@news_category"].Value = string.IsNullOrEmpty(data.CategoryName) ? string.Empty : data.CategoryName;
                            command.Parameters.Add("@news_text", DbType.String);
                            command.Parameters["@news_text"].Value = string.IsNullOrEmpty(data.NewsText) ? string.Empty : data.NewsText;

                            command.ExecuteNonQuery();
                        }
                    }

                    // Reached only after every insert has succeeded.
                    transaction.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Maps each BIGMIR_WEATHER row to a BigmirWeather, in reader order. The result is empty,
        /// not null, when the table has no rows.
        /// </summary>
        public List<BigmirWeather> BigmirWeather
        {
            get
            {
                var result = new List<BigmirWeather>();

                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM BIGMIR_WEATHER", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The integer columns go through SafeValue, while the date and
                                // both text columns use the typed Get methods directly.
                                // UpdateBigmirWeather writes empty strings for null text to match
                                // this.
                                var weather = new BigmirWeather()
                                {
                                    Date = reader.GetDateTime(reader.GetOrdinal("date")),
                                    WeatherTypeId = reader.SafeValue<int>("weather_type_id"),
                                    WeatherTypeDescr = reader.GetString(reader.GetOrdinal("weather_type_descr")),
                                    CityName = reader.GetString(reader.GetOrdinal("city_name")),
                                    TempNight = reader.SafeValue<int>("temp_night"),
                                    TempDay = reader.SafeValue<int>("temp_day")
                                };

                                result.Add(weather);
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Works the same way as UpdateNews, but for weather. A null list does nothing, and any
        /// other list, even an empty one, fully replaces BIGMIR_WEATHER inside one transaction.
        /// </summary>
        public void UpdateBigmirWeather(List<BigmirWeather> weathers)
        {
            lock (_locker)
            {
                if (weathers == null)
                {
                    return;
                }

                using (SQLiteTransaction transaction = Connection.BeginTransaction())
                {
                    using (SQLiteCommand command = new SQLiteCommand("DELETE FROM BIGMIR_WEATHER", Connection, transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    foreach (BigmirWeather data in weathers)
                    {
                        using (SQLiteCommand command = new SQLiteCommand("INSERT INTO BIGMIR_WEATHER (date, weather_type_id, weather_type_descr, city_name, temp_night, temp_day) VALUES (@date, @weather_type_id, @weather_type_descr, @city_name, @temp_night, @temp_day)", Connection, transaction))
                        {
                            // The date is bound as DbType.DateTime so that GetDateTime can read it
                            // back in the BigmirWeather getter.
                            command.Parameters.Add("@date", DbType.DateTime);
                            command.Parameters["@date"].Value = data.Date;
                            command.Parameters.Add("@weather_type_id", DbType.Int32);
                            command.Parameters["@weather_type_id"].Value = data.WeatherTypeId;
                            command.Parameters.Add("@weather_type_descr", DbType.String);
                            command.Parameters["@weather_type_descr"].Value = string.IsNullOrEmpty(data.WeatherTypeDescr) ? string.Empty : data.WeatherTypeDescr;
                            command.Parameters.Add("@city_name", DbType.String);
                            command.Parameters["@city_name"].Value = string.IsNullOrEmpty(data.CityName) ? string.Empty : data.CityName;
                            command.Parameters.Add("@temp_night", DbType.Int32);
                            command.Parameters["@temp_night"].Value = data.TempNight;
                            command.Parameters.Add("@temp_day", DbType.Int32);
                            command.Parameters["@temp_day"].Value = data.TempDay;

                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.CheckAndCommit(true);
                }
            }
        }

        /// <summary>
        /// Reads every BIGMIR_CURRENCY_RATES row into a BigmirCurrencyRate. The currency_short_name
        /// column fills CurrencyName, and the six rate columns are read as decimals with
        /// GetDecimal.
        /// </summary>
        public List<BigmirCurrencyRate> CurrencyRates
        {
            get
            {
                var result = new List<BigmirCurrencyRate>();

                using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM BIGMIR_CURRENCY_RATES", Connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The local is named weather, but it holds a currency rate.
                                var weather = new BigmirCurrencyRate()
                                {
                                    Date = reader.GetDateTime(reader.GetOrdinal("date")),
                                    CurrencyId = reader.SafeValue<int>("currency_id"),
                                    CurrencyName = reader.GetString(reader.GetOrdinal("currency_short_name")),
                                    CashBuy = reader.GetDecimal(reader.GetOrdinal("cash_buy")),
                                    CashBuyDynamic = reader.GetDecimal(reader.GetOrdinal("cash_buy_dynamic")),
                                    CashSale = reader.GetDecimal(reader.GetOrdinal("cash_sale")),
                                    CashSaleDynamic = reader.GetDecimal(reader.GetOrdinal("cash_sale_dynamic")),
                                    Nbu = reader.GetDecimal(reader.GetOrdinal("nbu")),
                                    NbuDynamic = reader.GetDecimal(reader.GetOrdinal("nbu_dynamic"))
                                };

                                result.Add(weather);
                            }
                        }
                    }
                }

                return result;
            }
        }
    }
}
