using AppConfigurator;
using Castle.Windsor;
using Interfaces.ClientService;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The refund pages (phone entry, code entry) ask the refund context before each request for
    /// a confirmation code: one refund may ask three times, a refund begun anew (context cleared)
    /// may ask again.
    /// </summary>
    public class DispatcherRefundTests
    {
        [Fact]
        public void RefundConfirmationCodeIsAskedForAtMostThreeTimesPerRefund()
        {
            using (var container = new WindsorContainer())
            {
                container.Install(new ClientServiceInstaller());
                var refund = container.Resolve<IRefundContext>();
                refund.PayId = 42;

                Assert.True(refund.CanGenerateWelvito());
                Assert.True(refund.CanGenerateWelvito());
                Assert.True(refund.CanGenerateWelvito());
                Assert.False(refund.CanGenerateWelvito());

                refund.Clear();
                Assert.Equal(0, refund.PayId);
                Assert.True(refund.CanGenerateWelvito());
            }
        }
    }
}
