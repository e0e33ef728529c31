/*
 * View model for the ticket search entry page. Its constructor builds departure and arrival
 * station lists for three cultures from translated text. The display properties turn a typed
 * station name into a matching entry from any of the three lists, store the match's ID in
 * UserVariables and raise DataValid. DataValid turns true only once both stations and a dispatch
 * date are set.
 */
using Dispatcher.AnimationKeyboards.AutoComplete;
using static Dispatcher.Context.ModuleContext;
using Dispatcher.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dispatcher.Xaml.TicketsUA
{
    class TicketsUaEnterVm : PageVM
    {
        /// <summary>
        /// Keyed by culture name; filled once in the constructor with one entry array per culture.
        /// </summary>
        private readonly Dictionary<string, AutoCompleteEntry[]> routeDictionary = new Dictionary<string, AutoCompleteEntry[]>();

        public TicketsUaEnterVm()
        {
            var enRoutes = GetRoutes("en-US");
            var rusRoutes = GetRoutes("ru-RU");
            var uaRoutes = GetRoutes("uk-UA");

            routeDictionary.Add("en-US", enRoutes);
            routeDictionary.Add("ru-RU", rusRoutes);
            routeDictionary.Add("uk-UA", uaRoutes);
        }

        public AutoCompleteEntry[] EnRoutes => routeDictionary.ContainsKey("en-US") ? routeDictionary["en-US"]: null;

        public AutoCompleteEntry[] RuRoutes => routeDictionary.ContainsKey("ru-RU") ? routeDictionary["ru-RU"] : null;

        public AutoCompleteEntry[] UaRoutes => routeDictionary.ContainsKey("uk-UA") ? routeDictionary["uk-UA"] : null;

        private AutoCompleteEntry stationFrom;

        /// <summary>
        /// Setting either station also raises DataValid, because that property depends on both.
        /// </summary>
        public AutoCompleteEntry StationFrom
        {
            get { return stationFrom; }
            set
            {
                stationFrom = value;
                NotifyPropertyChanged("StationFrom");
                NotifyPropertyChanged("DataValid");
            }
        }

        private AutoCompleteEntry stationTo;

        public AutoCompleteEntry StationTo
        {
            get { return stationTo; }
            set
            {
                stationTo = value;
                NotifyPropertyChanged("StationTo");
                NotifyPropertyChanged("DataValid");
            }
        }

        public string StationFromDisplay
        {
            // With no station chosen the text box shows an empty string rather than null.
            get => StationFrom?.DisplayName ?? string.Empty;
            set
            {
                // The name is looked up in all three culture lists, so a name typed in any of
                // these languages selects the same kind of entry.
                var station = GetStationByName(value);
                StationFrom = station;
                // An unmatched name sets StationFrom to null but leaves any earlier station_from
                // value in UserVariables as it was.
                if (station != null)
                {
                    UserVariables["station_from"] = station.ID;
                }
            }
        }

        public string StationToDisplay
        {
            get => StationTo?.DisplayName ?? string.Empty;
            set
            {
                var station = GetStationByName(value);
                StationTo = station;
                if (station != null)
                {
                    UserVariables["station_to"] = station.ID;
                }
                NotifyPropertyChanged("DataValid");
            }
        }

        private string dispatchDateDisplay;
        public string DispatchDateDisplay
        {
            get => dispatchDateDisplay;
            set
            {
                // Only a changed value is written to UserVariables and announced; setting the same
                // text again does nothing.
                if (dispatchDateDisplay != value)
                {
                    UserVariables["dispatch_date"] = value;
                    dispatchDateDisplay = value;
                    NotifyPropertyChanged("DispatchDateDisplay");
                    NotifyPropertyChanged("DataValid");
                }
            }
        }
        
        

        /// <summary>
        /// For example, two stations with an empty date gives false, and setting a date then makes
        /// it true.
        /// </summary>
        public bool DataValid => StationTo != null && StationFrom != null && !string.IsNullOrEmpty(DispatchDateDisplay);

        private AutoCompleteEntry GetStationByName(string name)
        {
            // Null or empty names return no entry without searching.
            if (string.IsNullOrEmpty(name))
                return null;

            // Returns the first entry whose DisplayName matches ignoring case across every
            // culture's list, or null if none does.
            return routeDictionary.SelectMany(route => route.Value).FirstOrDefault(item => item.DisplayName.ToLower().Equals(name.ToLower(), StringComparison.CurrentCultureIgnoreCase));      
        }

        /// <summary>
        /// Parses the translated string for the given culture into entries; the text holds records
        /// separated by ';', each made of two '|'-separated parts.
        /// </summary>
        private AutoCompleteEntry[] GetRoutes(string cultureName)
        {
            var data = LanguageContext.Translate(1264, cultureName);
            var components = data.Split(';');
            var entries = new List<AutoCompleteEntry>(); 

            foreach (var component in components)
            {
                // Empty parts are dropped, so "A||B" still gives two parts.
                var destination = component.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                // Records with any other part count are skipped: from "A|B;C;D|E|F" only A|B
                // becomes an entry.
                if (destination.Length == 2)
                {
                    var arrivalHeader = destination[0];
                    var arrivalItem = destination[1];

                    var entry = new AutoCompleteEntry(arrivalHeader, arrivalItem, arrivalItem);
                    entries.Add(entry);
                }
            }

            return entries.ToArray();
        }
    }
}
