/*
 * Start page that waits for the payments receiver to become idle and then loads the configured
 * start page through UIDispatcher. Until then it shows a view model with an error text and an
 * optional map. The StateIdle subscription is made in the constructor and removed once it fires or
 * when the page unloads.
 */
using System;
using System.Windows;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Controls.Base;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml
{
	public partial class UIStartClass
	{
	    public UIStartClass()
	    {
		    InitializeComponent();
	        ModuleContext.PaymentsReceiver.StateIdle += OnStateIdle;
	    }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();
            // When the receiver is already idle, the page proceeds at once instead of waiting for
            // StateIdle.
            if (ModuleContext.PaymentsReceiver.State == Garvifen.BusinessObjects.PR.PrState.Idle)
            {
                OnStateIdle(null, null);
                return;
            }

            var uiStartVM = new UIStartVM();
            DataContext = uiStartVM;
        }

	    private void OnStateIdle(object sender, EventArgs e)
	    {
	        // Unsubscribing first means one subscription triggers at most one page load.
	        ModuleContext.PaymentsReceiver.StateIdle -= OnStateIdle;
            LoadStartPage();
	    }

	    private void LoadStartPage()
	    {
	        try
	        {
	            UIDispatcher.LoadStartPage();
	        }
	        catch (Exception ex)
	        {
	            // Errors are logged and swallowed, so a failed load leaves this page on screen.
	            BaseContentControl.Logger.Error(ex);
	        }
	    }

	    public override void TimerTimeout()
	    {
	        // On this page, a timeout only resets the language to the default.
	        ModuleContext.LanguageContext.ChangeLanguageToDefault();
	    }

        private void UIStartUnloaded(object sender, RoutedEventArgs e)
        {
            ModuleContext.PaymentsReceiver.StateIdle -= OnStateIdle;
        }
    }

    class UIStartVM
    {
        public Garvifen.BusinessObjects.Map.KioskMap MapData { get; set; }

        public string ErrorText
        {
            get
            {
                // If the printer-failure bit is set in the error flags, text 2080 is used;
                // otherwise the active skin's UiStartUid is used.
                var errorUid = ((ModuleContext.PaymentsReceiver.ErrorType & Garvifen.BusinessObjects.PR.PR_ERROR_TYPE.PrinterFailure) > 0)
                    ? 2080 : UIDispatcher.SkinManager.ActiveSkin.UiStartUid;

                return ModuleContext.LanguageContext.Translate(errorUid, "Text", "Вибачте, з технічних причин термінал не працює");
            }   
        }

        /// <summary>
        /// True only when map data has an image that reports existing.
        /// </summary>
        public bool HasMap => MapData?.Image != null && MapData.Image.Exists;
    }
}
