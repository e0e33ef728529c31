/*
 * Shows a popup of language buttons, with any button whose culture is in the disabled list removed
 * at initialization. A single handler on the popup receives every bubbled Clicked event. When the
 * source is a LanguageButton, it logs the change and switches the language. Every click, on a
 * language button or not, then closes the dialog. The language context and event manager are
 * resolved on first use and cached in fields.
 */
using Dispatcher.Context;
using Dispatcher.Controls.Base;
using Dispatcher.Controls.Containers;
using Dispatcher.Controls.Language;
using Dispatcher.Helpers;
using Interfaces.Language;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Utilities;
using Utilities.ExtensionHelpers;
using Interfaces.DB;
using Interfaces.Event;
using log4net;

namespace Dispatcher.MessageBoxes
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class LanguageSelectionPopup : PopupBox
    {
        private ILanguageContext _languageContext;
        private IDBEventManager _eventManager;

        /// <summary>
        /// The ?? assignment resolves the context once and reuses the cached instance on later
        /// reads.
        /// </summary>
        protected ILanguageContext LanguageContext => _languageContext = _languageContext ?? DependencyManager.Resolve<ILanguageContext>();

        protected IDBEventManager EventManager => _eventManager = _eventManager ??
                                                                  DependencyManager.Resolve<IDBEventManager>();

        public LanguageSelectionPopup()
        {
            InitializeComponent();
            // Registered on the popup itself, so clicks from any child control derived from the
            // base control's Clicked event arrive here.
            AddHandler(BaseControl.ClickedEvent, new RoutedEventHandler(LanguageButtonClicked));
        }

        private void LanguageButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            if (routedEventArgs.OriginalSource is LanguageButton languageButton)
            {
                EventManager.AddToEventLog(EventSource.Dispatcher, EventCode.LanguageChanged,
                    "Мова змінена на: " + languageButton.CultureName);
                LanguageContext.ChangeLanguage(languageButton.CultureName);
            }

            UIDispatcher.CloseDialogWindow();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // ToList copies the buttons first, so removing from Children inside ForEach does not
            // change the collection being iterated.
            LanguageButtons.Children.OfType<LanguageButton>().ToList().ForEach(x =>
            {
                if (LanguageContext.DisabledLanguages.Contains(x.CultureName))
                {
                    LanguageButtons.Children.Remove(x);
                }
            });
        }

        ~LanguageSelectionPopup()
        {
            RemoveHandler(BaseControl.ClickedEvent, new RoutedEventHandler(LanguageButtonClicked));
        }
    }
}
