/*
 * Page view model that loads meter readings from the "counters_list" variable, lets the page edit
 * them, and stores them back. Initialize reads the JSON string from
 * ClientServiceContext.AllVariables, maps each item to the view-side Meter type and appends it to
 * DataSource. GoNext is allowed only while no new reading is below its old one; it then writes the
 * list back as JSON under the same key in Variables and moves on. GoBack clears the last service
 * validation before returning to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AutoMapper;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Newtonsoft.Json;
using Utilities.ExtensionHelpers;
using MeterData = Garvifen.BusinessObjects.Gioc.ItemData.Meter;

namespace Dispatcher.Xaml.MultiplyServices.ViewModels
{
    public class CountersValidationInfoViewModel : PageVM, IInitializableModel
    {
        public CountersValidationInfoViewModel()
        {
            GoNextCommand = new RelayCommand(ExecuteGoNext, CanExecuteGoNext);
            GoBackCommand = new RelayCommand(ExecuteGoBack);
            DataSource = new ObservableCollection<Meter>();
        }

        private ObservableCollection<Meter> _dataSource;
        
        public ObservableCollection<Meter> DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_dataSource == value)
                {
                    return;
                }
                _dataSource = value;
                NotifyPropertyChanged(nameof(DataSource));
            }
        }

        public RelayCommand GoBackCommand { get; set; }

        public RelayCommand GoNextCommand { get; set; }

        public void Initialize()
        {
            try
            {
                var meterModels = Mapper.Map<List<MeterData>, List<Meter>>(
                    JsonConvert.DeserializeObject<List<MeterData>>(ClientServiceContext.AllVariables.ValueFor<string>("counters_list")));

                // Deserializing and mapping both happen before this line, so a missing or
                // malformed value throws before anything is added. The exception is logged, an
                // error box is shown, and DataSource stays as it was.
                DataSource.AddRange(meterModels);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                UIDispatcher.ShowTextMessageBox(TextWindowType.Error);
            }
        }

        private bool CanExecuteGoNext(object o)
        {
            // An empty list passes, because All is true when there are no elements. For example,
            // old 120 and new 115 for any meter disables Next.
            return DataSource.All(x => x.NewValue >= x.OldValue);
        }
        
        private void ExecuteGoNext(object o)
        {
            SaveData();
            UIDispatcher.LoadSummaryOrReceivePaymentPage();
        }
        
        private static void ExecuteGoBack(object o)
        {
            Dispatcher.Context.ModuleContext.ClientServiceContext.ClearLastServiceValidation();
            UIDispatcher.GoToPreviousPage(backUppedVariables: true);
        }

        private void SaveData()
        {
            // Maps each view item back to the business type in collection order, so the stored
            // JSON keeps the list order shown on the page.
            var counters = DataSource.Select(Mapper.Map<Meter, MeterData>).ToList();
            Variables["counters_list"] = JsonConvert.SerializeObject(counters);
        }
    }
}
