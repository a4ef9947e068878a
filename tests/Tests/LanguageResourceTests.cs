using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every text key that UICore looks up (scanned from its sources now) is in both language
    /// dictionaries, which ApplicationExtensions.SetLanguage merges; FindResourceSafe throws on a
    /// missing key. Reads files only: no WPF type is loaded.
    /// </summary>
    public class LanguageResourceTests
    {
        // FindResourceSafe / FindResourceSafe<string> / TryFindResourceSafe / SetResourceReference
        // with a literal key (also as a later argument, e.g. (Application.Current, "key")).
        static readonly Regex CsLookup = new(@"(?:FindResource\w*|SetResourceReference)\s*(?:<string>)?\(([^""();]*?)""([^""]+)""");
        // Keys chosen in a switch expression, then looked up through a variable
        // (MainWindow.xaml.cs: UpdateAdvice.Major/Minor => "Main_Settings_ContextMenu_Badged_Tooltip_...").
        static readonly Regex CsSwitchArm = new(@"=>\s*""([A-Za-z0-9]+_[A-Za-z0-9_]+)""");
        static readonly Regex XamlLookup = new(@"\{(?:Dynamic|Static)Resource\s+(?:ResourceKey=)?([^\s}]+)\s*\}");
        static readonly Regex Placeholder = new(@"\{\d+\}");

        [Fact]
        public void EveryLookedUpKeyIsInBothLanguages()
        {
            var src = Path.Combine(RepoRoot(), "UICore", "src");
            var keys = new SortedSet<string>();
            foreach (var file in Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories))
            {
                var text = File.ReadAllText(file);
                // Style keys (SetResourceReference(StyleProperty, ...)) are not texts.
                keys.UnionWith(CsLookup.Matches(text).Where(m => !m.Groups[1].Value.Contains("StyleProperty")).Select(m => m.Groups[2].Value));
                keys.UnionWith(CsSwitchArm.Matches(text).Select(m => m.Groups[1].Value));
            }
            foreach (var file in Directory.EnumerateFiles(src, "*.xaml", SearchOption.AllDirectories))
                keys.UnionWith(XamlLookup.Matches(File.ReadAllText(file)).Select(m => m.Groups[1].Value));
            Assert.Contains("MessageBoxManager_OK", keys);
            Assert.Contains("Main_Settings_ContextMenu_Badged_Tooltip_Recommond", keys);

            var en = Load(Path.Combine(src, "Wpf", "Resources", "Language", "en.xaml"));
            var zh = Load(Path.Combine(src, "Wpf", "Resources", "Language", "zh-cn.xaml"));
            var missingEn = keys.Except(en.Keys).ToList();
            var missingZh = keys.Except(zh.Keys).ToList();
            Assert.Empty(missingEn);
            Assert.Empty(missingZh);
            // Both languages carry the same keys and the same string.Format placeholders.
            Assert.Equal(en.Keys.OrderBy(k => k), zh.Keys.OrderBy(k => k));
            var placeholderMismatch = en.Keys.Where(k => Holes(en[k]) != Holes(zh[k])).ToList();
            Assert.Empty(placeholderMismatch);
        }

        static string Holes(string s) => string.Join(",", Placeholder.Matches(s).Select(m => m.Value).Distinct().OrderBy(v => v));

        static Dictionary<string, string> Load(string path)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            return XDocument.Load(path).Root.Elements().ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
        }

        static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Lanrabex.sln"))) dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("Lanrabex.sln not found above " + AppContext.BaseDirectory);
        }
    }
}
