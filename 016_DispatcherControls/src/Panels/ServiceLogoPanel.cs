/*
 * A templated control that holds data about one service: its info, name, pay method and icon type.
 * When these are not given, it fills them from the current item of an IClientServiceManager.
 * OnInitialized does this once, leaving ServiceInfo alone when it is already set or bound.
 * UpdateControl re-reads the values on demand, and a ServiceInfo passed to it takes precedence.
 * The manager is resolved lazily and cached in a static field, so every instance shares it.
 */
namespace Dispatcher.Controls.Panels
{
    using Dispatcher.Controls.Base;
    using Interfaces.ClientService;
    using Garvifen.BusinessObjects.CommunalProperties;
    using Garvifen.BusinessObjects.Service;
    using System;
    using System.Windows;
    using Utilities;

    public class ServiceLogoPanel : BaseContentControl
    {
        public static readonly DependencyProperty ServiceInfoProperty;
        public static readonly DependencyProperty ServiceNameProperty;
        public static readonly DependencyProperty IsSlimViewProperty;
        public static readonly DependencyProperty PayMethodProperty;
        public static readonly DependencyProperty ServiceTypeIconProperty;

        /// <summary>
        /// Shared by all instances; it is set on the first non-null resolve and looked up again on
        /// each access while it is still null.
        /// </summary>
        private static IClientServiceManager clientServiceManager;

        static ServiceLogoPanel()
        {
            ServiceInfoProperty = DependencyProperty.Register("ServiceInfo", typeof(ServiceInfo), typeof(ServiceLogoPanel), new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));
            ServiceNameProperty = DependencyProperty.Register("ServiceName", typeof(string), typeof(ServiceLogoPanel), new PropertyMetadata(null, BaseContentControl.PropertyChangedCallback));
            IsSlimViewProperty = DependencyProperty.Register("IsSlimView", typeof(bool), typeof(ServiceLogoPanel), new PropertyMetadata(false, BaseContentControl.PropertyChangedCallback));
            PayMethodProperty = DependencyProperty.Register("PayMethod", typeof(int), typeof(ServiceLogoPanel), new PropertyMetadata(0, BaseContentControl.PropertyChangedCallback));
            ServiceTypeIconProperty = DependencyProperty.Register("ServiceTypeIcon", typeof(ServiceTypeIcon), typeof(ServiceLogoPanel), new PropertyMetadata(ServiceTypeIcon.Unknown, BaseContentControl.PropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ServiceLogoPanel), new FrameworkPropertyMetadata(typeof(ServiceLogoPanel)));
        }

        public ServiceInfo ServiceInfo
        {
            get { return (ServiceInfo)GetValue(ServiceInfoProperty); }
            set { SetValue(ServiceInfoProperty, value); }
        }

        public string ServiceName
        {
            get { return (string)GetValue(ServiceNameProperty); }
            set { SetValue(ServiceNameProperty, value); }
        }

        public bool IsSlimView
        {
            get { return (bool)GetValue(IsSlimViewProperty); }
            set { SetValue(IsSlimViewProperty, value); }
        }

        public int PayMethod
        {
            get { return (int)GetValue(PayMethodProperty); }
            set { SetValue(PayMethodProperty, value); }
        }

        public ServiceTypeIcon ServiceTypeIcon
        {
            get { return (ServiceTypeIcon)GetValue(ServiceTypeIconProperty); }
            set { SetValue(ServiceTypeIconProperty, value); }
        }

        public IClientServiceManager ClientServiceManager => clientServiceManager ?? (clientServiceManager = DependencyManager.Resolve<IClientServiceManager>());

        /// <summary>
        /// Update set ServiceInfo and ServiceName from ClientServiceManager
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            //if in control define 
            var binding = this.GetBindingExpression(ServiceInfoProperty);
            // A local value or a binding on ServiceInfo means the owner supplies it, so the
            // current item is used only when neither is present.
            if (ServiceInfo == null && binding == null && ClientServiceManager != null)
            {
                ServiceInfo = ClientServiceManager.CurrentItem.Service;
                ServiceName = ClientServiceManager.CurrentItem.Service.Service.ServiceName;
            }

            //update pay method if need
            PayMethod = ClientServiceManager?.CurrentItem?.PaymentMethod ?? PayMethod;


            // Called after the values are filled, so Initialized handlers already see them.
            base.OnInitialized(e);
        }

        /// <summary>
        /// Update set ServiceInfo and ServiceName from ClientServiceManager or parameter 
        /// </summary>
        /// <param name="serviceInfo"></param>
        public void UpdateControl(ServiceInfo serviceInfo = null)
        {
            // Precedence is the argument, then the current item's service, then the value already
            // held.
            ServiceInfo = serviceInfo ?? ClientServiceManager?.CurrentItem?.Service ?? ServiceInfo;
            // Unlike ServiceInfo, the name has no fallback to its old value and can become null.
            // If the argument has no inner Service, the name comes from the current item even
            // though ServiceInfo came from the argument.
            ServiceName = serviceInfo?.Service?.ServiceName ?? ClientServiceManager?.CurrentItem?.Service?.Service?.ServiceName;

            PayMethod = ClientServiceManager?.CurrentItem?.PaymentMethod ?? PayMethod;
        }

    }
}
