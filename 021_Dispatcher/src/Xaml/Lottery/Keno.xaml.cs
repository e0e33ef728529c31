/*
 * Keno lottery page: on initialization it switches off the jackpot fetch and takes the cached
 * KenoVM from VariableCachedData as both ViewModel and DataContext.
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
    /// Interaction logic for Keno.xaml
    /// </summary>
    public partial class Keno : LotteryPage
    {
        public Keno()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            needJackpotFetch = false;
            KenoVM kenoVM;
            LotteryVM lotteryVM;
            lotteryVM = ViewModel = kenoVM = Controls.VariableCachedData.ModelFor<KenoVM>();
            DataContext = lotteryVM;
            // Called only after those fields are set, so LotteryPage's own initialization finds
            // them already in place.
            base.OnInitialized(e);
        }
    }
}
