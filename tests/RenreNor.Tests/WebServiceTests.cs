/*
 * Runs the WordNet and translation service programs as child processes on free loopback ports,
 * shared by all tests of the class through an xUnit class fixture. It points the core
 * configuration at their URLs and checks lookups, translations, error reporting and
 * culture-to-code mapping. The fixture constructor waits until each process prints its first line,
 * and Dispose kills both processes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RenreNor.Core;
using Xunit;

namespace RenreNor.Tests
{
    /// <summary>
    /// Starts the WordNet and translation stand-ins on free local ports and stops them after.
    /// </summary>
    public sealed class LocalServices : IDisposable
    {
        /// <summary>
        /// Both processes belong to the fixture and end in Dispose.
        /// </summary>
        private readonly Process wordNet;
        private readonly Process translate;

        public string WordNetUrl { get; }
        public string TranslateUrl { get; }

        public LocalServices()
        {
            // Start blocks until a process is listening, so the translation service starts only
            // after WordNet is ready.
            wordNet = Start(typeof(global::WordNetService.Program), out string wordNetAddress);
            translate = Start(typeof(global::TranslateService.Program), out string translateAddress);
            WordNetUrl = wordNetAddress + "?s=";
            TranslateUrl = translateAddress;
        }

        private static Process Start(Type program, out string address)
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so the child process can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = program.Assembly.Location;
            // Under Mono the assembly is run by the mono executable with its quoted path before
            // the port, e.g. mono "…/WordNetService.exe" 50123; otherwise the executable is
            // started with the port as its only argument.
            bool mono = Type.GetType("Mono.Runtime") != null;
            Process process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in writes one line once it listens.
            process.StandardOutput.ReadLine();
            address = "http://127.0.0.1:" + port + "/";
            return process;
        }

        public void Dispose()
        {
            foreach (Process process in new[] { wordNet, translate })
            {
                // WaitForExit ensures the process has ended before its handle is disposed.
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }

    public class WebServiceTests : IClassFixture<LocalServices>
    {
        public WebServiceTests(LocalServices services)
        {
            // xUnit builds the test class once per test, so this configuration is reapplied before
            // every test.
            CoreConfigurationManager.Configure(new CoreTests.TestConfiguration
            {
                WordNetServiceUrl = services.WordNetUrl,
                TranslationServiceUrl = services.TranslateUrl
            });
        }

        [Fact]
        public void WordNetLookupGivesTheSensesOfEachPartOfSpeech()
        {
            DefinitionCollection result = WordNet.Lookup("save");

            Assert.StartsWith("http://127.0.0.1:", result.ServiceUrl);
            // Noun comes before Verb, and the noun has a single sense.
            Assert.Equal(new[] { "Noun", "Verb" }, result.Definitions.Select(d => d.DefinitionType));
            Assert.Equal("save ((sports) the act of preventing the opposition from scoring) \"the goalie made a brilliant save\"; \"the relief pitcher got credit for a save\"", Assert.Single(result.Definitions[0].Meanings));
            Assert.Equal(11, result.Definitions[1].Meanings.Count);
            Assert.Equal("salvage, salve, relieve, save (save from ruin, destruction, or harm)", result.Definitions[1].Meanings[0]);
        }

        [Fact]
        public void WordNetLookupOfAnUnknownWordReportsNoDefinitions()
        {
            RenreNorException e = Assert.Throws<RenreNorException>(() => WordNet.Lookup("qwzxv"));
            Assert.Equal("No definitions found", e.Message);
        }

        [Fact]
        public void TranslationSendsTheWholeTextAndLanguagePair()
        {
            // The "&", "|" and non-ASCII characters check that the text arrives whole; the "[de] "
            // prefix in the answer shows the target code that was sent.
            GoogleTranslator.TranslationResponse response = GoogleTranslator.Translate("Salt & pepper | Grüße", GoogleTranslator.DotNetCode2GoogleCode("en-GB"), GoogleTranslator.DotNetCode2GoogleCode("de-DE"));

            Assert.Equal(200, response.Status);
            Assert.Equal("[de] Salt & pepper | Grüße", response.Data.TranslatedText);
        }

        [Fact]
        public void TranslationToAnUnsupportedCodeIsRefusedWithStatus400()
        {
            // "xx" bypasses DotNetCode2GoogleCode and goes to the service as given.
            GoogleTranslator.TranslationResponse response = GoogleTranslator.Translate("Hello", "en", "xx");

            Assert.Equal(400, response.Status);
            Assert.False(string.IsNullOrEmpty(response.Details));
        }

        [Fact]
        public void CulturesMapToTheServiceCodesOrToEmptyWhenItCannotTranslateThem()
        {
            Assert.Equal("iw", GoogleTranslator.DotNetCode2GoogleCode("he-IL"));
            Assert.Equal("no", GoogleTranslator.DotNetCode2GoogleCode("nb-NO"));
            Assert.Equal("zh-CN", GoogleTranslator.DotNetCode2GoogleCode("zh-Hans"));
            // Chinese is mapped by script, not region, so Hong Kong's traditional script gives
            // zh-TW.
            Assert.Equal("zh-TW", GoogleTranslator.DotNetCode2GoogleCode("zh-Hant-HK"));
            Assert.Equal("", GoogleTranslator.DotNetCode2GoogleCode("xx-XX"));
        }
    }
}
