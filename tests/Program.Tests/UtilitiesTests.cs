using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Network.ServiceClients.Model;
using Utilities;
using Utilities.DataStructures;
using Utilities.GenCode128;
using Xunit;

namespace Program.Tests
{
    public class UtilitiesTests
    {
        [Theory]
        // Start B, "ABC", checksum (104 + 33 + 2*34 + 3*35) % 103 = 1, stop.
        [InlineData("ABC", new[] { 104, 33, 34, 35, 1, 106 })]
        // A tab between letters is shifted into set A (98, 9 + 64).
        [InlineData("a\tb", new[] { 104, 65, 98, 73, 66, 24, 106 })]
        // Two control characters in a row switch to set A (101).
        [InlineData("ab\t\n", new[] { 104, 65, 66, 101, 73, 74, 30, 106 })]
        public void Code128ContentGivesTheSymbolValues(string text, int[] expected)
        {
            Assert.Equal(expected, new Code128Content(text).Codes);
        }

        [Fact]
        public void Code128ImageDrawsTheStartAndStopBars()
        {
            using (var image = (Bitmap)Code128Rendering.MakeBarcodeImage("ABC", 1, false, 0.5f))
            {
                // 4 symbols of 11 modules, checksum 11, stop 13.
                Assert.Equal(68, image.Width);
                Assert.Equal(34, image.Height);
                var row = new bool[image.Width];
                for (var x = 0; x < image.Width; x++)
                    row[x] = image.GetPixel(x, 0).R < 128;
                // Start B is bar 2, space 1, bar 1, space 2, bar 1, space 4.
                Assert.Equal(new[] { true, true, false, true, false, false, true, false, false, false, false }, row.Take(11));
                // Stop ends with bar 2 after space 1 and bar 1.
                Assert.Equal(new[] { true, false, true, true }, row.Skip(row.Length - 4));
            }
        }

        [Theory]
        [InlineData("4149 49** **** 1234", '*')]
        [InlineData("XXXX XXXX 1234", '•')]
        public void MaskHelperFindsTheMaskCharacter(string pattern, char expected)
        {
            Assert.Equal(expected, MaskHelpers.GetPatternChar(pattern, '•'));
        }

        [Fact]
        public void ConcurrentItemBuildsAnEmptyValueOnceForTwoReaders()
        {
            // Both readers must pass the wait before either resets it, a short window, so the
            // pair is started together on many fresh items.
            for (var round = 0; round < 500; round++)
            {
                var calls = 0;
                var item = new ConcurrentItem<ShortToken>(() =>
                {
                    Interlocked.Increment(ref calls);
                    Thread.Sleep(1);
                    return new ShortToken { AccessToken = Guid.NewGuid() };
                });
                using (var start = new Barrier(2))
                {
                    var readers = new[]
                    {
                        new Thread(() => { start.SignalAndWait(); item.Get(); }),
                        new Thread(() => { start.SignalAndWait(); item.Get(); })
                    };
                    foreach (var reader in readers)
                        reader.Start();
                    foreach (var reader in readers)
                        reader.Join();
                }

                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ExpirationListDropsAnItemAfterItsOwnLifetime()
        {
            var list = new ExpirationList<string>();
            list.Add("header", 0);
            Thread.Sleep(50);

            Assert.False(list.Any());
        }
    }
}
