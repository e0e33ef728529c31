using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using AutoMapper;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The program's start: App.InitializeMapper adds every mapper profile of the screens and checks
    /// them, so one broken or repeated map stops every start.
    /// </summary>
    public class DispatcherStartTests
    {
        private static readonly Lazy<IMapper> ProgramMapperInstance = new Lazy<IMapper>(() =>
        {
            typeof(Dispatcher.App).GetMethod("InitializeMapper", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return Mapper.Instance;
        });

        /// <summary>The mapper as the program sets it up at start (AutoMapper's static Mapper, set once).</summary>
        internal static IMapper ProgramMapper => ProgramMapperInstance.Value;

        [Fact]
        public void StartSetsUpAValidMapperForEveryScreenProfile()
        {
            Assert.NotNull(ProgramMapper);
        }

        /// <summary>The window opens on the default page and the service menu shows its messages in a box, both loaded by name.</summary>
        [Fact]
        public void PagesLoadedByNameAtStartAreCompiledIntoTheProgram()
        {
            using (var stream = typeof(Dispatcher.App).Assembly.GetManifestResourceStream("Dispatcher.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                var compiled = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
                Assert.Contains($"xaml/{Dispatcher.Helpers.UIDispatcher.DefaultPage}.baml".ToLowerInvariant(), compiled);
                Assert.Contains("messageboxes/unavaiblemessage.baml", compiled);
            }
        }
    }
}
