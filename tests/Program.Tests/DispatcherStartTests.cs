using System;
using System.Reflection;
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
    }
}
