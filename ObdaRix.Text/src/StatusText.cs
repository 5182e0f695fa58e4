/*
 * Maps connection states and problems to status messages, each read from the wrapped TextCatalog
 * when a property or method is called. Parameterless states use text.Get, while states about a
 * particular display or network adapter pass its name to text.Format. Nothing is cached, and the
 * constructor stores the catalog without a null check.
 */
namespace ObdaRix.Text
{
    public sealed class StatusText
    {
        private readonly TextCatalog text;

        public StatusText(TextCatalog text) => this.text = text;

        public string NotConnected => text.Get("status.notConnected");
        public string Connecting => text.Get("status.connecting");
        public string HeldForSetup => text.Get("status.heldForSetup");
        public string Disconnected => text.Get("status.disconnected");
        public string CableUnplugged => text.Get("status.cableUnplugged");
        public string ConnectionLost => text.Get("status.connectionLost");
        public string Asleep => text.Get("status.asleep");
        public string ReconnectsOnWake => text.Get("status.reconnectsOnWake");
        public string ScreenStopped => text.Get("status.screenStopped");
        public string PictureStopped => text.Get("status.pictureStopped");
        public string AccountStopped => text.Get("status.accountStopped");
        public string ConnectionTurnedOff => text.Get("status.connectionTurnedOff");
        public string FreeHourEnded => text.Get("status.freeHourEnded");
        public string CouldNotStart => text.Get("status.couldNotStart");
        public string ThisPcNeedsUpdate => text.Get("win.status.thisPcNeedsUpdate");
        public string RestartPc => text.Get("win.status.restartPc");
        public string SecureStorageUnreadable => text.Get("win.status.secureStorageUnreadable");
        public string Reconnecting => text.Get("common.reconnecting");
        public string TrialEnded => text.Get("status.trialEnded");
        public string LicenceCheck => text.Get("status.licenceCheck");
        public string SignInToConnect => text.Get("status.signInToConnect");
        public string TrustAgain => text.Get("status.trustAgain");
        public string CannotVerifyHint => text.Get("win.status.cannotVerifyHint");
        public string NotAnsweringShort => text.Get("status.notAnsweringShort");
        public string UseCable => text.Get("win.attention.useCable");
        /// <summary>
        /// The display name is the only Format argument; the fixed advice without a name is
        /// UseCable just above.
        /// </summary>
        public string CableAvailable(string displayName) => text.Format("win.attention.cableAvailable", displayName);

        public string QuitOn(string displayName) => text.Format("status.quitOn", displayName);
        public string DisplayNeedsUpdate(string displayName) => text.Format("win.status.displayNeedsUpdate", displayName);
        public string WentToSleep(string displayName) => text.Format("status.wentToSleep", displayName);
        public string NotFound(string displayName) => text.Format("status.notFound", displayName);
        /// <summary>
        /// Two catalog texts are joined in code with a literal space rather than through a catalog
        /// pattern, so the separator and the order of sentence and hint stay fixed whatever the
        /// language.
        /// </summary>
        public string NotAnswering(string displayName) => text.Format("status.notAnswering", displayName) + " " + text.Get("status.notAnsweringHint");
        public string IPv6OffOnDisplay(string displayName) => text.Format("win.status.ipv6OffOnDisplay", displayName);
        /// <summary>
        /// Each IPv6 problem has a message and a separate fix text taking the same name. The
        /// display fix reads its key under the connect prefix while the adapter fix stays under
        /// win.status, so editing one pair means looking in two catalog sections.
        /// </summary>
        public string IPv6OffOnDisplayFix(string displayName) => text.Format("connect.displayIPv6Off", displayName);
        public string IPv6OffOnAdapter(string adapter) => text.Format("win.status.ipv6OffOnAdapter", adapter);
        public string IPv6OffOnAdapterFix(string adapter) => text.Format("win.status.ipv6OffOnAdapterFix", adapter);
        public string CannotVerify(string displayName) => text.Format("status.cannotVerify", displayName);
        public string EncryptionFailed(string displayName) => text.Format("status.encryptionFailed", displayName);
        public string LookingFor(string displayName) => text.Format("status.lookingFor", displayName);
        public string WaitingForCamera(string displayName) => text.Format("status.waitingForCamera", displayName);

        /// <summary>
        /// These two read keys under the touchDisplay prefix while taking the same single display
        /// name as the other status methods.
        /// </summary>
        public string InBackground(string displayName) => text.Format("touchDisplay.status.inBackground", displayName);
        public string TurnedOffOn(string displayName) => text.Format("touchDisplay.status.turnedOff", displayName);
    }
}
