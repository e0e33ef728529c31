/*
 * Text box that shows the display data of a client service and offers a command to open its
 * requisites. When ClientService is set to null, it falls back to the current item of the resolved
 * IClientServiceManager. Its changes are reported through INotifyPropertyChanged. After
 * initialization, an empty Text is bound one way to ClientService.DisplayData, and
 * ShowRequisitesCommand passes the current ClientService to the UI manager.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Dispatcher.Controls.Commands;
using Interfaces.ClientService;
using Interfaces.UI;
using Utilities;

namespace Dispatcher.Controls.Inputs
{
  public class RequisiteBox : TextBox, INotifyPropertyChanged
  {
    public static readonly DependencyProperty ClientServiceProperty = DependencyProperty.Register("ClientService", 
      typeof(IClientService), typeof(RequisiteBox), new PropertyMetadata(null, PropertyChangedCallback, CoerceClientServiceCallback));

    public static readonly DependencyProperty ShowRequisitesCommandProperty =
        DependencyProperty.Register("ShowRequisitesCommand", typeof(ICommand), typeof(RequisiteBox), new PropertyMetadata(null));

    static RequisiteBox()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(RequisiteBox), new FrameworkPropertyMetadata(typeof(RequisiteBox)));
    }

    public RequisiteBox()
    {
      // Each instance gets its own command, which opens the requisites box for that instance's
      // current ClientService.
      ShowRequisitesCommand = new RelayCommand(ShowRequisitesExecute);
    }

    private static object CoerceClientServiceCallback(DependencyObject dependencyObject, object baseValue)
    {
      // Assigning null selects the client service manager's current item instead.
      if (baseValue == null)
      {
        return DependencyManager.Resolve<IClientServiceManager>().CurrentItem;
      }
      return baseValue;
    }

    private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
        RequisiteBox requisiteBox = (RequisiteBox) dependencyObject;
        // Forwards the dependency property change to PropertyChanged under the property's
        // registered name.
        requisiteBox.NotifyPropertyChanged(dependencyPropertyChangedEventArgs.Property.Name);
    }
    
    public IClientService ClientService
    {
        get { return (IClientService)GetValue(ClientServiceProperty); }
        set { SetValue(ClientServiceProperty, value); }
    }
    
    public ICommand ShowRequisitesCommand
    {
        get { return (ICommand)GetValue(ShowRequisitesCommandProperty); }
        set { SetValue(ShowRequisitesCommandProperty, value); }
    }

    /// <summary>
    /// Static, so the UI manager is resolved on first use and then shared by every RequisiteBox.
    /// </summary>
    private static IUIManager uiManager;
    public IUIManager UIManager
    {
      get { return uiManager ?? (uiManager = DependencyManager.Resolve<IUIManager>()); }
    }
    
    private void ShowRequisitesExecute(object o)
    {
      UIManager.ShowRequisitesBox(ClientService);
    }
    
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        // The binding is added only when no Text was given, so text that was set explicitly is
        // kept; it is one-way, so edits never flow back to ClientService.
        if (string.IsNullOrEmpty(Text))
        {
            var bind = new Binding()
            {
                Path = new PropertyPath("ClientService.DisplayData"),
                Source = this,
                Mode = BindingMode.OneWay
            };

            BindingOperations.SetBinding(this, TextBox.TextProperty, bind);
        }
    }

    #region INotifyPropertyChanged Members
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void NotifyPropertyChanged(string propertyName)
    {
        // Copies the handler before the null check, so an unsubscribe between the check and the
        // call cannot leave it null.
        var took = PropertyChanged;
        if (took != null)
        {
            took(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion
    }
}
