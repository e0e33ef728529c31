/*
 * Holds the printer list and printing options as a bindable object. Printers is an
 * ObservableCollection whose first element serves as DefaultPrinter. The integer indexer reads by
 * position, and on write it either replaces an existing entry or appends when the index is past
 * the end. The scalar properties raise PropertyChanged only on a real change, except
 * EncashCheckCount, which notifies on every assignment. Replacing the Printers collection itself
 * raises nothing.
 */
using System.Windows;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.ObjectModel;
using Gma.QrCodeNet.Encoding;
using Garvifen.BusinessObjects.Printers;

// ReSharper disable once CheckNamespace
namespace SettingsConfig.Sections
{
    [System.Serializable]
    public class PrintersSettings: INotifyPropertyChanged
    {
        #region Data

        private int encashCheckCount = 2;
        private bool usePrinterManager = true;
        private bool workWithoutPrinter = true;
        /// <summary>
        /// encashmentCheckType and _qrErrorCorrectionLevel have no initialiser, so both start at
        /// their enum's zero value.
        /// </summary>
        private EncashmentCheckType encashmentCheckType;
        private ObservableCollection<PrinterTypeSettings> printers = new ObservableCollection<PrinterTypeSettings>();
        private ErrorCorrectionLevel _qrErrorCorrectionLevel;
        private bool _showAddPrintersButtons;
        private bool _printAsRasterImage = true;

        #endregion

        #region Properties

        /// <summary>
        /// Kept out of XML because it only mirrors Printers[0], which is already serialized with
        /// the collection. When the list is empty, the getter returns the type's default instead of
        /// throwing.
        /// </summary>
        [XmlIgnore]
        public PrinterTypeSettings DefaultPrinter
        {
            get
            {
                return Printers.FirstOrDefault();
            }
            set
            {
                // On an empty list the indexer appends, so setting DefaultPrinter always leaves
                // the value at position 0.
                this[0] = value;
            }
        }

        public PrinterTypeSettings this[int index]
        {
            get
            {
                // Reads go straight to the collection, so an index outside 0 to Count-1 throws an
                // ArgumentOutOfRangeException.
                return Printers[index];
            }
            set
            {
                // Any index past the end appends the value instead of placing it at that index.
                // For example, with two printers, setting index 5 adds the value at position 2. A
                // negative index falls through to the replace branch and throws there.
                if (Printers.Count - 1 < index)
                {
                    Printers.Add(value);
                }
                else
                {
                    // Replacing an element raises the collection's own CollectionChanged, not this
                    // class's PropertyChanged.
                    Printers[index] = value;
                }
            }
        }

        public ObservableCollection<PrinterTypeSettings> Printers
        {
            get { return printers; }
            // This setter raises no notification and has no null guard. Bindings to Printers keep
            // the old collection until they read it again, and assigning null makes DefaultPrinter
            // and the indexer throw.
            set { printers = value; }
        }
 
        public bool WorkWithoutPrinter
        {
            get { return workWithoutPrinter; }
            set
            {
                if (workWithoutPrinter != value)
                {
                    workWithoutPrinter = value;
                    NotifyPropertyChanged("WorkWithoutPrinter");
                }
            }
        }

        public bool UsePrinterManager
        {
            get { return usePrinterManager; }
            set
            {
                if (usePrinterManager != value)
                {
                    usePrinterManager = value;
                    NotifyPropertyChanged("UsePrinterManager");
                }
            }
        }

        public int EncashCheckCount
        {
            get { return encashCheckCount; }
            set
            {
                // Unlike the neighbouring setters, this one has no equality check, so every
                // assignment notifies.
                encashCheckCount = value;
                NotifyPropertyChanged("EncashCheckCount");
            }
        }

        public EncashmentCheckType EncashmentCheckType
        {
            get { return encashmentCheckType; }
            set
            {
                if (encashmentCheckType != value)
                {
                    encashmentCheckType = value;
                    NotifyPropertyChanged("EncashmentCheckType");
                }
            }
        }

        public ErrorCorrectionLevel QrErrorCorrectionLevel
        {
            get { return _qrErrorCorrectionLevel; }
            set
            {
                if (_qrErrorCorrectionLevel != value)
                {
                    _qrErrorCorrectionLevel = value;
                    NotifyPropertyChanged("QrErrorCorrectionLevel");
                }
            }
        }

        public bool ShowAddPrintersButtons
        {
            get { return _showAddPrintersButtons; }
            set
            {
                if (_showAddPrintersButtons != value)
                {
                    _showAddPrintersButtons = value;
                    NotifyPropertyChanged("ShowAddPrintersButtons");
                }
            }
        }

        public bool PrintAsRasterImage
        {
            get { return _printAsRasterImage; }
            set
            {
                if (_printAsRasterImage != value)
                {
                    _printAsRasterImage = value;
                    NotifyPropertyChanged("PrintAsRasterImage");
                }
            }
        }

        #endregion
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string nameValue)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameValue));
        }
    }
}
