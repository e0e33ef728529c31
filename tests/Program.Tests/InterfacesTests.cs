using Interfaces;
using Interfaces.PosTerminal.Enums;
using Xunit;

namespace Program.Tests
{
    public class InterfacesTests
    {
        [Fact]
        public void VerifoneScreenText_GivesThePaymentState()
        {
            // Spaces around the screen text do not stop the match.
            Assert.Equal(PosOperationStatus.PinEntryIsNeeded, "  ОЧIКУЄТЬСЯ ПIН  ".GetState());
        }

        [Fact]
        public void VerifoneScreenText_WithTwoPhrases_TheEarlierStateInTheListWins()
        {
            // With two known phrases, the state placed earlier in the list wins, not the phrase
            // that comes first in the text.
            Assert.Equal(PosOperationStatus.CardWasRead, VerifoneTextStatusDictionary.GetState("СХВАЛЕНО\nЗАБЕРIТЬ КАРТУ"));
        }

        [Fact]
        public void VerifoneScreenText_UnknownOrMissing_KeepsTheOperationInProgress()
        {
            Assert.Equal(PosOperationStatus.InProgress, VerifoneTextStatusDictionary.GetState("ТЕСТ"));
            // A null text gives InProgress and does not throw.
            Assert.Equal(PosOperationStatus.InProgress, VerifoneTextStatusDictionary.GetState(null));
        }

        [Fact]
        public void CommandResult_WithAValue_IsTheSuccessTheReadersCheck()
        {
            var read = new CommandResult<CardData>(new CardData());
            Assert.Equal(OperationResult.Success, read.Result);
            // Success and OK are the same value, so readers that check either one accept a read
            // value.
            Assert.Equal(OperationResult.OK, read.Result);

            // A failed command carries no value.
            var failed = new CommandResult<CardData>("no card", OperationResult.CardAlreadyUsedOrNoMoneyLeft);
            Assert.NotEqual(OperationResult.Success, failed.Result);
            Assert.Null(failed.Value);
        }
    }
}
