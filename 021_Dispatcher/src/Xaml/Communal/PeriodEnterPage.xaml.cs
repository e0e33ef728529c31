/*
 * Dialog for entering a date period on a CommunalInfo. When both dates already exist, they are
 * filled into PeriodEnter as two dd.MM.yy values joined by the control's first separator
 * character. Saving is enabled only when the input is complete and the start date precedes the end
 * date. Save writes both dates into the target and closes the dialog, and a timeout closes the
 * dialog without writing anything.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;
using Garvifen.BusinessObjects.CommunalProperties;

namespace Dispatcher.Xaml.Communal
{
    public partial class PeriodEnterPage
    {
        public PeriodEnterPage()
        {
            // The command exists before InitializeComponent, so the XAML can bind to it while it
            // is being built.
            SaveCommand = new RelayCommand(SaveCommandExecute, CanExecuteSaveCommand);

            InitializeComponent();

            Initialize();
        }

        /// <summary>
        /// When null, both reading and saving use
        /// ClientServiceManager.CurrentItem.CommunalInfoContext instead.
        /// </summary>
        private CommunalInfo _communalInfo = null;
        public PeriodEnterPage(CommunalInfo communalInfo)
        {
            SaveCommand = new RelayCommand(SaveCommandExecute, CanExecuteSaveCommand);

            InitializeComponent();

            _communalInfo = communalInfo;

            Initialize();
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand 
        {
            get => _saveCommand;
            set
            {
                if (_saveCommand == value) return;

                _saveCommand = value;
                NotifyPropertyChanged(nameof(SaveCommand));
            }
        }

        public void SaveCommandExecute(object o)
        {
            var communalInfo = _communalInfo ?? ClientServiceManager.CurrentItem.CommunalInfoContext;
            // Dates are written to the CommunalInfo passed to the constructor, or else to the
            // current client context. The dialog closes in every case.
            if (communalInfo != null && this.GetPeriod(out DateTime dateFrom, out DateTime dateTo))
            {
                communalInfo.DateFrom = dateFrom;
                communalInfo.DateTo = dateTo;
            }
            UIDispatcher.CloseDialogWindow();
        }

        public bool CanExecuteSaveCommand(object o)
        {
            // Both checks are needed: the input must be complete, and the parsed period must run
            // forward in time.
            return PeriodEnter.IsComplete && CheckPeriod();
        }

        public void Initialize()
        {
            var communalInfo = _communalInfo ?? ClientServiceManager.CurrentItem.CommunalInfoContext;
            // Prefills only when both dates are present; a lone date leaves the input empty.
            if(communalInfo.DateFrom != null)
            {
                if(communalInfo.DateTo != null)
                {
                    PeriodEnter.SetInput = $"{communalInfo.DateFrom.Value.ToString("dd.MM.yy")}{PeriodEnter.TextSeparator.FirstOrDefault()}{communalInfo.DateTo.Value.ToString("dd.MM.yy")}";
                }
            }
        }

        private bool CheckPeriod()
        {
            // The comparison is strict, so a period that starts and ends on the same date is
            // rejected.
            return GetPeriod(out DateTime dateFrom, out DateTime dateTo) && dateFrom < dateTo;
        }

        private bool GetPeriod(out DateTime dateFrom, out DateTime dateTo)
        {
            // Both out values start at DateTime.MinValue, which they keep when parsing fails.
            dateFrom = dateTo = DateTime.MinValue;

            // Splits the text on the first separator character; the first part is parsed as the
            // start date and the second as the end date, using the current culture's rules.
            string [] pair = PeriodEnter.Text.Split(PeriodEnter.TextSeparator.FirstOrDefault());
            return DateTime.TryParse(pair[0], out dateFrom) && DateTime.TryParse(pair[1], out dateTo);
        }
        /// <summary>
        /// On timeout the dialog closes and no dates are written.
        /// </summary>
        public override void TimerTimeout()
        {
            UIDispatcher.CloseDialogWindow();
        }
    }
}
