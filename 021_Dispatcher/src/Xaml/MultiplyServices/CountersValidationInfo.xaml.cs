/*
 * Sets up a page whose view model is created in the constructor, handed to the base page through
 * InitializeOnLoad, and used as the binding context.
 */
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Context;
using Dispatcher.Controls;
using Dispatcher.Helpers;
using Utilities.ExtensionHelpers;
using Dispatcher.Xaml.MultiplyServices.ViewModels;
using log4net;
using log4net.Core;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.Validation;

namespace Dispatcher.Xaml.MultiplyServices
{
    /// <summary>
    /// Interaction logic for CountersValidationInfo.xaml
    /// </summary>
    public partial class CountersValidationInfo : Dispatcher.Controls.Page
    {
        public CountersValidationInfo()
        {
            InitializeOnLoad = new CountersValidationInfoViewModel();
            // The same instance serves as the DataContext, and it is set before
            // InitializeComponent, so the XAML bindings resolve against it from the start.
            DataContext = InitializeOnLoad;
            InitializeComponent();
        }
    }
}
