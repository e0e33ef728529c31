/*
 * Shows one button per enabled language and, on a click, either opens a language-selection popup
 * or switches directly to the next language in the row. At initialization, buttons for disabled
 * languages are removed from the panel before the remaining buttons are captured in _buttons. The
 * current button is the one whose CultureName matches the language context's culture. When the
 * context reports a property change, each button's IsSelected flag is recomputed on the
 * application's dispatcher. A direct switch logs a language-change event and asks the language
 * context to change language, which in turn drives the selection update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dispatcher.Controls.Base;
using Interfaces.DB;
using Interfaces.Language;
using Interfaces.Event;
using Interfaces.UI;
using Utilities;

namespace Dispatcher.Controls.Language
{
    public partial class LanguageSelector
    {
        public static readonly DependencyProperty UsePopupForSelectLanguageProperty =
            DependencyProperty.Register("UsePopupForSelectLanguage", typeof(bool), typeof(LanguageSelector), new PropertyMetadata(true));

        /// <summary>
        /// When this is false when clicking on a language it will just move to the next.
        /// When this is true when a language is clicked on the language popup is opened
        /// </summary>
        public bool UsePopupForSelectLanguage
        {
            get { return (bool)GetValue(UsePopupForSelectLanguageProperty); }
            set { SetValue(UsePopupForSelectLanguageProperty, value); }
        }

        private ILanguageContext _languageContext;

        private LanguageButton[] _buttons;

        /// <summary>
        /// Index of the button after the current one, wrapping around. For example, with three
        /// buttons and the current one at index 2, it gives (2+1)%3 = 0. When no button matches the
        /// culture, IndexOf returns -1, so it gives 0, the first button.
        /// </summary>
        private int NextIndex { get { return (Array.IndexOf(_buttons, CurrentItem) + 1) % _buttons.Length; } }

        /// <summary>
        /// Despite its name, this returns the current button's own index, or -1 when the culture
        /// has no button.
        /// </summary>
        private int NextVisibleIndex { get { return Array.IndexOf(_buttons, CurrentItem); } }

        private LanguageButton VisibleButton => NextVisibleIndex >= 0 ? _buttons[NextVisibleIndex] : null;

        private LanguageButton NextButton => _buttons[NextIndex];

        protected IUIManager UIManager
        {
            get { return _uiManager ?? (_uiManager = DependencyManager.Resolve<IUIManager>()); }
        }

        private IUIManager _uiManager;

        /// <summary>
        /// Resolved in the field initializer, so the event manager is obtained once, when each
        /// selector is constructed.
        /// </summary>
        private readonly IDBEventManager _eventManager = DependencyManager.Resolve<IDBEventManager>();

        public LanguageSelector()
        {
            InitializeComponent();
            this.AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(LanguageButtonClicked));
        }

        private void LanguageButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            // Popup mode is the default, and in that mode any click only opens the popup without
            // changing the language here.
            if (UsePopupForSelectLanguage)
            {
                UIManager.ShowLanguageSelectionPopupBox(20);
                return;
            }

            if (routedEventArgs.OriginalSource is LanguageButton && NextButton != null)
            {
                // The log entry records the next button's culture name before the switch, and the
                // change itself goes through the language context rather than through the buttons.
                _eventManager.AddToEventLog(EventSource.Hardware, EventCode.LanguageChanged, "Мова змінена на: " + NextButton.CultureName);
                LanguageContext.ChangeLanguage(NextButton.CultureName);
            }
        }

        protected ILanguageContext LanguageContext
        {
            get { return _languageContext ?? (_languageContext = DependencyManager.Resolve<ILanguageContext>()); }
        }

        public LanguageButton CurrentItem
        {
            get
            {
                // Falls back to the thread's current UI culture when no language context is
                // available.
                var culture = LanguageContext?.Culture.Name ?? CultureInfo.CurrentUICulture.Name;
                return _buttons.FirstOrDefault(o => o.CultureName == culture);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // ToList takes a snapshot of the buttons first, so removing children from the panel
            // inside the loop does not alter the collection being enumerated.
            ButtonsPanel.Children.OfType<LanguageButton>().ToList().ForEach(x => {
                if (LanguageContext.DisabledLanguages.Contains(x.CultureName))
                {
                    ButtonsPanel.Children.Remove(x);
                }
            });
          
            // Captured after removal, so disabled languages are never cycled to or selected.
            _buttons = ButtonsPanel.Children.OfType<LanguageButton>().ToArray();
            if (LanguageContext != null)
            {
                LanguageContext.PropertyChanged += LanguageContextOnPropertyChanged;
            }
            
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            var selected = VisibleButton;
            foreach (var button in _buttons)
            {
                // IsSelected is set to true for every button other than the one matching the
                // current culture, and false for that one. When no button matches, every button
                // gets true.
                button.IsSelected = !Equals(button, selected);
            }
        }

        private void LanguageContextOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Queued on the application's dispatcher so the button updates run on the UI thread,
            // whichever thread raised the change.
            Application.Current.Dispatcher.BeginInvoke(new Action(UpdateSelection));
        }

        ~LanguageSelector()
        {
            this.RemoveHandler(BaseControl.ClickedEvent, new RoutedEventHandler(LanguageButtonClicked));
        }
    }
}
