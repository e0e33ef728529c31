using System;
using System.Collections;
using System.Linq;
using System.Resources;
using GenericSkin.Interfaces;
using GenericSkin.Skins;
using Xunit;

namespace Program.Tests
{
    public class SkinTests
    {
        [Fact]
        public void EverySkinPointsAtAResourceDictionaryCompiledIntoTheSkinAssembly()
        {
            var assembly = typeof(SkinBase).Assembly;
            string[] compiled;
            using (var stream = assembly.GetManifestResourceStream("GenericSkin.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                // WPF compiles each XAML page into an entry of the assembly's g.resources whose
                // key is the lower-case path ending in .baml, so these keys are what a skin's URI
                // must match.
                compiled = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
            }

            // Types implementing either interface count as skins, and Activator needs a public
            // parameterless constructor on each of them.
            var skins = assembly.GetTypes()
                .Where(t => !t.IsAbstract && (typeof(ISkin).IsAssignableFrom(t) || typeof(ISettingAboveSkin).IsAssignableFrom(t)))
                .Select(t => Activator.CreateInstance(t))
                .Select(s => s is ISkin skin ? (skin.Name, skin.ResourceDictionaryUri) : (((ISettingAboveSkin)s).Name, ((ISettingAboveSkin)s).ResourceDictionaryUri))
                .ToList();

            Assert.Contains(skins, s => s.Name == "Default");
            foreach (var (name, uri) in skins)
            {
                const string prefix = "/GenericSkin;component/";
                Assert.StartsWith(prefix, uri.OriginalString);
                // For example, "/GenericSkin;component/Skins/Dark.xaml" becomes "skins/dark.baml",
                // the form the resource keys take.
                var baml = uri.OriginalString.Substring(prefix.Length).Replace(".xaml", ".baml").ToLowerInvariant();
                Assert.True(compiled.Contains(baml), $"{name}: {uri} is not in the skin assembly");
            }
        }
    }
}
