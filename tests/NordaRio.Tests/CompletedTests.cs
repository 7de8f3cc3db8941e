/*
 * Checks that the completion dialog picks its label text from the exit code and disposes itself
 * when Close is clicked. It also checks that the embedded localization XML holds the three dialog
 * strings for each of 35 languages.
 */
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace NordaRio.Tests
{
    public class CompletedTests
    {
        /// <summary>
        /// 3010 counts as success just like 0, while 1603 gets the error text with the code
        /// appended.
        /// </summary>
        [Theory]
        [InlineData("0", "IXVEVO Support Assistant has been installed successfully.")]
        [InlineData("3010", "IXVEVO Support Assistant has been installed successfully.")]
        [InlineData("1603", "Installation failed with error: 1603")]
        public void DialogReportsTheExitCodeAndCloses(string exitCode, string expected)
        {
            // AslLanguage caches the first culture it reads.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Completed form = new Completed(exitCode);
            // Show makes the form modeless, and a modeless form is disposed by Close, which the
            // final assertion relies on.
            form.Show();
            // Controls are looked up by name, so renaming btnClose or lblInstall breaks this test.
            Button close = (Button)form.Controls["btnClose"];

            Assert.Equal(expected, form.Controls["lblInstall"].Text);
            Assert.Equal("Close", close.Text);
            close.PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void EveryLanguageHasEveryKey()
        {
            XmlDocument document = new XmlDocument();
            using (Stream stream = typeof(Completed).Assembly.GetManifestResourceStream("NordaRio.Installer_Localize.xml"))
            {
                document.Load(stream);
            }
            string[] languages = { "ar-SA", "bg-BG", "cs-CZ", "da-DK", "de-DE", "el-GR", "en-US", "es-ES", "et-EE", "fi-FI", "fr-FR", "he-IL",
                "hu-HU", "it-IT", "ja-JP", "ko-KR", "lt-LT", "lv-LV", "nb-NO", "nl-NL", "pl-PL", "pt-BR", "pt-PT", "ro-RO", "ru-RU", "sk-SK",
                "sl-SI", "sr-BA", "sv-SE", "th-TH", "tr-TR", "uk-UA", "zh-CN", "zh-HK", "zh-TW" };
            foreach (string language in languages)
            {
                foreach (string key in new[] { "Instal_End", "Install_error", "Install_Close" })
                {
                    // Each string sits at language element then key element under the root, for
                    // example "de-DE/Install_Close".
                    XmlNode node = document.DocumentElement.SelectSingleNode(language + "/" + key);
                    // A missing node and an empty one both fail, and the message names the pair.
                    Assert.True(node != null && node.InnerText != "", language + "/" + key);
                }
            }
        }
    }
}
