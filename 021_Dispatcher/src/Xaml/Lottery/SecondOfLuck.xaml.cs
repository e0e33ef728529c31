/*
 * Second of Luck lottery page: on initialization it switches off the jackpot fetch and takes the
 * cached SecondVM from VariableCachedData as both ViewModel and DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dispatcher.Controls;
using Dispatcher.Xaml.Lottery.Base;
using Dispatcher.Xaml.Lottery.Models;

namespace Dispatcher.Xaml.Lottery
{
    /// <summary>
    /// Interaction logic for SecondOfLuck.xaml
    /// </summary>
    public partial class SecondOfLuck : LotteryPage
    {
        public SecondOfLuck()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            needJackpotFetch = false;
            SecondVM secondVM;
            LotteryVM lotteryVM;
            lotteryVM = ViewModel = secondVM = Controls.VariableCachedData.ModelFor<SecondVM>();
            DataContext = lotteryVM;
            // Base initialization runs last, after the flag, ViewModel and DataContext have been
            // assigned.
            base.OnInitialized(e);
        }
    }
}
