using Dispatcher.Xaml.MultiplyServices.ViewModels;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The rules of the payment screens that hold without WPF.
    /// </summary>
    public class DispatcherPaymentFlowsTests
    {
        [Fact]
        public void CountersPageGoesOnOnlyWhileNoNewReadingIsBelowTheOldOne()
        {
            var page = new CountersValidationInfoViewModel();
            Assert.True(page.GoNextCommand.CanExecute(null));

            page.DataSource.Add(new Meter { Number = "1", OldValue = 120.5m, NewValue = 120.5m });
            var second = new Meter { Number = "2", OldValue = 300m, NewValue = 299.9m };
            page.DataSource.Add(second);
            Assert.False(page.GoNextCommand.CanExecute(null));

            second.NewValue = 310m;
            Assert.True(page.GoNextCommand.CanExecute(null));
        }
    }
}
