/*
 * Supplies the shell's texts, such as the app name, icon states, menu commands, link kinds and
 * speed-test results, by looking each key up in the wrapped TextCatalog on every read. Only the
 * three methods take values: the day count goes to the catalog's plural lookup, and the level and
 * display names go to Format.
 */
namespace ObdaRix.Text
{
    public sealed class ShellText
    {
        /// <summary>
        /// Set once by the constructor and never replaced. A null catalog is not rejected here and
        /// only fails when a text is first read.
        /// </summary>
        private readonly TextCatalog text;

        public ShellText(TextCatalog text) => this.text = text;

        public string AppName => text.Get("app.name");
        public string IconConnected => text.Get("menu.statusConnected");
        public string IconConnecting => text.Get("menu.statusConnecting");
        public string IconAttention => text.Get("menu.statusAttention");
        public string Connect => text.Get("win.menu.connect");
        public string Retry => text.Get("common.retry");
        public string Disconnect => text.Get("mobile.controls.disconnect");
        public string Settings => text.Get("common.settingsMenu");
        public string Quit => text.Get("common.quitApp");
        public string Looking => text.Get("win.connect.looking");
        public string Thunderbolt => text.Get("link.thunderbolt");
        public string Ethernet => text.Get("link.ethernet");
        public string Wifi => text.Get("link.wifi");
        public string Usb => text.Get("link.usb");
        public string Cable => text.Get("link.cable");
        public string UnknownLink => text.Get("link.unknown");
        public string SpeedTestTitle => text.Get("speedTest.title");
        public string SpeedTestRunning => text.Get("speedTest.running");
        public string Excellent => text.Get("speedTest.excellent");
        public string Good => text.Get("speedTest.good");
        public string Slow => text.Get("speedTest.slow");
        public string NotTested => text.Get("speedTest.notTested");
        public string TestFailed => text.Get("speedTest.failed");
        public string TestInterrupted => text.Get("speedTest.interrupted");
        public string TestStopped => text.Get("speedTest.stopped");
        public string TestedToday => text.Get("speedTest.testedToday");
        public string TestedYesterday => text.Get("speedTest.testedYesterday");
        public string Stop => text.Get("common.stop");
        /// <summary>
        /// The count goes to text.Plural with the key rather than to Format, so choosing the
        /// singular or plural wording, for 1 versus 5 days say, is left to the catalog.
        /// </summary>
        public string TestedDaysAgo(long days) => text.Plural("speedTest.testedDaysAgo", days);
        public string SpeedTestRecommended(string levelName) => text.Format("speedTest.recommended", levelName);
        public string SpeedTestNotConnected(string displayName) => text.Format("win.speedTest.notConnected", displayName);
        public string ContinueOverWifi => text.Get("status.continueOverWifi");
        public string NetworkLink => text.Get("link.network");
        public string TestConnection => text.Get("quality.testConnection");
        public string RecommendedTag => text.Get("common.recommended");
        /// <summary>
        /// These use the same keys as SettingsText.Sound and SettingsText.Camera, so the menu and
        /// the settings tabs show the same wording when built on one catalog.
        /// </summary>
        public string Sound => text.Get("sound.switchTitle");
        public string Camera => text.Get("camera.tabTitle");
        public string Brightness => text.Get("menu.brightness");
    }
}
