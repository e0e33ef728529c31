/*
 * Shows a list of selectable values in pages of six, sends the chosen value for validation, and
 * keeps a global stack of earlier lists so that Back can step through them. InitPage pairs each
 * value from the page data with the shared input icon and replaces PagingItems. SelectedValue maps
 * the chosen value to a DTO, stores it as JSON in the current item's local variables and starts
 * validation. When validation completes, the current page data is pushed onto the history stack
 * before the derived hook and the base handling run. Back pops and re-shows the most recent list
 * while the stack has one, and otherwise leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using AutoMapper;

using Dispatcher.Commands;
using Dispatcher.Controls;
using Dispatcher.Controls.Commands;
using Dispatcher.Controls.Primitive;
using Dispatcher.Extensions;

using GenericSkin;

using Newtonsoft.Json;
using Garvifen.BusinessObjects;
using Garvifen.BusinessObjects.CommunalProperties;
using Garvifen.BusinessObjects.CommunalProperties.DTO;
using Garvifen.BusinessObjects.Payments;
using Garvifen.BusinessObjects.Validation;
using Utilities.ExtensionHelpers;

namespace Dispatcher.Xaml.Communal
{

    public class BaseSelectValuePage : Page
    {
        #region Fields
        private ICommand _selectCommand;

        private ICommand _backCommand;        
        
        /// <summary>
        /// Page data currently shown. It is set only by InitPage, and selection, Back and
        /// ValidationComplete all read it, so InitPage must run first.
        /// </summary>
        protected SelectValuePageData _selectValuePageData;

        private PagingItems<SelectValueData> _pagingItems;
        #endregion
        #region Properties
        #region ICommands declaration
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                // The reference check skips change notification when the same command is assigned
                // again.
                if (_selectCommand == value)
                    return;

                _selectCommand = value;
                NotifyPropertyChanged("SelectCommand");
            }
        }

        public ICommand BackCommand
        {
            get { return _backCommand; }
            set
            {
                if (_backCommand == value)
                    return;

                _backCommand = value;
                NotifyPropertyChanged("BackCommand");
            }
        }
        #endregion ICommands declaration

        /// <summary>
        /// The view binds to this list. The setter is protected so that only this class and derived
        /// pages can replace it.
        /// </summary>
        public PagingItems<SelectValueData> PagingItems
        {
            get { return _pagingItems; }
            protected set
            {
                if (_pagingItems == value)
                    return;

                _pagingItems = value;
                NotifyPropertyChanged("PagingItems");
            }
        }
        #endregion
        #region Methods

        protected void InitPage(SelectValuePageData selectValuePageData)
        {
            // A new PagingItems instance is built on every call, so the reference check in the
            // setter always sees a change. If SelectValues is null, the Select yields null and
            // that null goes to the PagingItems constructor.
            _selectValuePageData = selectValuePageData;
            //не рабоатет перерисовка, если тот же список
            PagingItems = new PagingItems<SelectValueData>(_selectValuePageData.SelectValues?.Select(x => new SelectValueData() { InputIcon = _selectValuePageData.InputIcon, Value = x }), 6);
        }

        /// <summary>
        /// Hook for derived pages. It runs after the page data has been pushed to the history and
        /// before the base completion handling.
        /// </summary>
        protected virtual void ValidationCompleteInternal()
        {
        }

        protected override void ValidationComplete(ValidationParam parameters)
        {
            // The history stack is created on the first completed validation and stored under a
            // global key, so it outlives this page instance.
            if (!ClientServiceManager.GlobalVariables.TryGetVariable("CommunalSelectValuePageTemplateHistory", out Stack<SelectValuePageData> templates))
            {
                templates = new Stack<SelectValuePageData>();
                ClientServiceManager.GlobalVariables.SetValue("CommunalSelectValuePageTemplateHistory", templates);
            }
            // Each completed validation adds one level that Back can later pop.
            templates.Push(_selectValuePageData);
            ValidationCompleteInternal();
            base.ValidationComplete(parameters);
        }

        protected void SelectedValue(object value)
        {
            // Only a SelectValueData parameter is handled; null or any other type returns without
            // effect.
            var itemValue = value as SelectValueData;

            if (itemValue == null)
            {
                return;
            }

            // The page-level key is copied onto the value only when the value has no key of its
            // own, so a key already on the value wins.
            if (!string.IsNullOrEmpty(_selectValuePageData.SelectValueKey) && string.IsNullOrEmpty(itemValue.Value.SelectValueKey))
            {
                itemValue.Value.SelectValueKey = _selectValuePageData.SelectValueKey;
            }

            var dto = AutoMapper.Mapper.Map<SelectValue, CommunalSelectValueDTO>(itemValue.Value);

            // The communal info context is reset before the new selection is stored and validated.
            ClientServiceManager.CurrentItem.CommunalInfoContext = null;
            ClientServiceManager.CurrentItem.Variables.SetValue("communal_selected_value_data", JsonConvert.SerializeObject(dto), VariableType.Local);
            ClientServiceManager.CurrentItem.Variables.MoveToReserv("communal_select_value_page_template");
            RequisitesValidator.BeginValidate(new ValidationParam("communal_select_value_validation")
            {
                ShowValidationScreen = true,
                OverrideServiceState = true,
            });

        }

        #region Commands methods
        protected void BackCommamdExecute(object parameter)
        {
            // Removes the variable named by the page's key, so a value chosen at this level is not
            // left set.
            if (!String.IsNullOrEmpty(_selectValuePageData.SelectValueKey))
            {
                ClientServiceManager.CurrentItem.Variables.RemoveVariable(_selectValuePageData.SelectValueKey);
            }
            // Example: list A is validated, which pushes A; if list B is then shown, Back
            // re-initialises the page with A. A second Back finds the stack empty and falls
            // through to the previous page.
            if (ClientServiceManager.GlobalVariables.TryGetVariable("CommunalSelectValuePageTemplateHistory", out Stack<SelectValuePageData> temp)
                && temp != null && temp.Any())
            {
                InitPage(temp.Pop());
                return;
            }
            WindowCommands.LoadPreviousPage.Execute(parameter);
        }
        #endregion
        #endregion
    }
}
