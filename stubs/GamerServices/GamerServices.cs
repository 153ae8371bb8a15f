// Stand-in for Xbox LIVE's Microsoft.Xna.Framework.GamerServices (sign-in, Guide, Marketplace),
// a sign-in and billing service that is not rebuilt. Nobody signs in, the Guide is never shown,
// the game always answers as a trial (unpaid) and the Marketplace opens nothing.
// The avatar parts of this namespace are in Avatar*.cs beside this file.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool isBoughtForTest;

        public static bool IsVisible { get { return false; } }

        /// <summary>
        /// The game asks for no simulation here; the stand-in answers trial whatever it says.
        /// </summary>
        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode { get { return !isBoughtForTest; } }

        /// <summary>
        /// Only a test's own call may make the game bought.
        /// </summary>
        internal static void SetBoughtForTest(bool bought) { isBoughtForTest = bought; }

        public static void ShowMarketplace(PlayerIndex player) { }
    }

    public enum GamerPresenceMode { None }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public abstract class Gamer
    {
        static readonly List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

        /// <summary>
        /// Nobody signs in, so this is always empty.
        /// </summary>
        public static IList<SignedInGamer> SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn { add { } remove { } }
        public static event EventHandler<SignedOutEventArgs> SignedOut { add { } remove { } }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return false; } }
        public GamerPresence Presence { get; private set; }

        private SignedInGamer() { }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
