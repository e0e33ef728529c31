/*
 * Start page for identity skins: it hides the timer and, once loaded, loads the service named by
 * the active skin's StartPage, falling back to the services page.
 */
using Dispatcher.Context;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml
{
    /// <summary>
    /// Interaction logic for SkinIdentityStartPage.xaml
    /// </summary>
    public partial class SkinIdentityStartPage
    {
        #region Конструкторы
        public SkinIdentityStartPage()
        {
            InitializeComponent();
            ShowTimer = false;
        }
        #endregion

        #region Методы

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();
            var activeSkin = UIDispatcher.SkinManager.ActiveSkin;
            // Short-circuits: a non-identity skin goes straight to the services page, and a failed
            // identity load falls back the same way.
            if (!activeSkin.IsIdentity || !ClientServiceContext.LoadServiceByIdentity(activeSkin.StartPage, false))
                ModuleContext.UiManager.LoadServicesPage();
        }
        #endregion

    }
}
