/*
 * Code-behind for the card expiry entry page: the constructor stores an optional continuation, and
 * OnInitialized passes it to a fresh EnterCardValidUntilVM set as the DataContext.
 */
using System;
using Dispatcher.Controls.Commands;
using Dispatcher.Helpers;

namespace Dispatcher.Xaml.MoneyTransfers
{
    /// <summary>
    /// Логика взаимодействия для EnterCardValidUntil.xaml
    /// </summary>
    public partial class EnterCardValidUntil
    {
        public Action Next;

        public EnterCardValidUntil(Action next = null)
        {
            // Next is stored before InitializeComponent, because OnInitialized can run during that
            // call and reads it.
            Next = next;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            var model = new EnterCardValidUntilVM();
            model.NextAction = Next;
            DataContext = model;
        }

    }
}
