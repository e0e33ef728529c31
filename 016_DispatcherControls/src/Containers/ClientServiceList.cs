/*
 * Control that exposes a sequence of client services, two boolean switches and an item-sum edit
 * command as dependency properties. Beyond these declarations and its default style key it has no
 * logic of its own.
 */
using Garvifen.BusinessObjects.Ad;
using Garvifen.BusinessObjects;
using System.Collections.Generic;
using System.Windows;
using Interfaces;
using Utilities;
using Interfaces.Repository;
using Garvifen.BusinessObjects.Payments;
using Newtonsoft.Json;
using Dispatcher.Controls.Base;
using Interfaces.ClientService;

namespace Dispatcher.Controls.Containers
{
    public class ClientServiceList : BaseControl
    {
        #region DependencyProperties

        /// <summary>
        /// All four properties register the base PropertyChangedCallback. Source and the command
        /// default to null, and both flags default to false.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = 
            DependencyProperty.Register("Source", typeof(IEnumerable<IClientService>), typeof(ClientServiceList), new PropertyMetadata(default(IEnumerable<IClientService>), PropertyChangedCallback));

        public static readonly DependencyProperty UseDeleterProperty =
            DependencyProperty.Register("UseDeleter", typeof (bool), typeof (ClientServiceList), 
            new PropertyMetadata(default(bool), PropertyChangedCallback));

        public static readonly DependencyProperty UseCheckerProperty =
            DependencyProperty.Register("UseChecker", typeof (bool), typeof (ClientServiceList),
            new PropertyMetadata(default(bool), PropertyChangedCallback));

        public static readonly DependencyProperty EditListItemSumCommandProperty =
           DependencyProperty.Register("EditListItemSumCommand", typeof(Commands.RelayCommand), typeof(ClientServiceList),
            new PropertyMetadata(default(Commands.RelayCommand), PropertyChangedCallback));

        #endregion

        #region Properites

        /// <summary>
        /// Typed as IEnumerable, so any sequence can be assigned; this class neither enumerates nor
        /// copies it.
        /// </summary>
        public IEnumerable<IClientService> Source
        {
            get { return (IEnumerable<IClientService>)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool UseDeleter
        {
            get { return (bool)GetValue(UseDeleterProperty); }
            set { SetValue(UseDeleterProperty, value); }
        }

        public bool UseChecker
        {
            get { return (bool)GetValue(UseCheckerProperty); }
            set { SetValue(UseCheckerProperty, value); }
        }

        /// <summary>
        /// Only stores the command object; nothing in this class executes it.
        /// </summary>
        public Commands.RelayCommand EditListItemSumCommand
        {
            get { return (Commands.RelayCommand)GetValue(EditListItemSumCommandProperty); }
            set { SetValue(EditListItemSumCommandProperty, value); }
        }

        #endregion

        /// <summary>
        /// Points DefaultStyleKey at this type, so WPF looks up the style keyed by
        /// ClientServiceList instead of the base class's style.
        /// </summary>
        static ClientServiceList()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ClientServiceList), new FrameworkPropertyMetadata(typeof(ClientServiceList)));
        }
    }
}
