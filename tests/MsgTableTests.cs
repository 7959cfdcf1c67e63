/*
 * Checks the static message table: loading a language fills MsgHash with that language's texts,
 * and an unknown code such as "xx" falls back to English. It also checks that every MSG_ key the
 * client and updater sources read through MsgHash is present in each language's table. Each test
 * instance first points HOME at a new empty temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace MiteNia.Tests
{
    // MsgTable is static; tests that load it share this collection so they do not run in parallel.
    [Collection("MsgTable")]
    public class MsgTableTests
    {
        public MsgTableTests()
        {
            string home = Path.Combine(Path.GetTempPath(), "mitenia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        [Theory]
        [InlineData("zh-tw", "結束")]
        [InlineData("en", "Exit")]
        [InlineData("zh-cn", "退出")]
        [InlineData("jp", "終了")]
        [InlineData("xx", "Exit")]
        public void LoadGivesTheLanguageAndFallsBackToEnglish(string lang, string exitText)
        {
            // Loading Japanese first means the English expected for "xx" must come from the
            // fallback overwriting those texts, not from English left behind by an earlier test.
            MsgTable.Load("jp");
            MsgTable.Load(lang);
            Assert.Equal(exitText, MsgTable.MsgHash["MSG_SCSC_MENU_EXIT"]);
        }

        [Fact]
        public void EveryKeyTheCodeReadsIsInAllTables()
        {
            DirectoryInfo root = new FileInfo(typeof(MsgTableTests).Assembly.Location).Directory;
            while (!Directory.Exists(Path.Combine(root.FullName, "MiteNia"))) root = root.Parent;
            // Captures the quoted MSG_ name inside MsgHash[...]. For example,
            // MsgHash["MSG_SCSC_MENU_EXIT"] yields MSG_SCSC_MENU_EXIT.
            Regex read = new Regex("MsgHash\\[[^\\]]*\"(MSG_[A-Z0-9_]+)\"");
            string[] keys = new[] { "MiteNia", "ObbeTorUpdater" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(root.FullName, d, "src"), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => read.Matches(File.ReadAllText(f)).Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToArray();
            // A floor on the count, so a wrong source root or a regex that matches little fails
            // here instead of passing with almost nothing to check.
            Assert.True(keys.Length > 150);

            foreach (MsgTable.LangType lang in MsgTable.LangType.ALL) {
                // Cleared before each load so a key missing from this language cannot be hidden by
                // the same key left from the previous language's load.
                MsgTable.MsgHash.Clear();
                MsgTable.Load(lang.ToString());
                Assert.Empty(keys.Where(k => !MsgTable.MsgHash.ContainsKey(k)).Select(k => lang + ":" + k));
            }
        }
    }
}
