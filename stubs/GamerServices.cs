/*
 * Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, trial mode and
 * the marketplace), which MonoGame does not have. Sign-in is not rebuilt: ShowSignIn signs in a
 * local profile, with no account and no UI. Billing answers unpaid: the game stays in trial mode
 * and the marketplace changes nothing.
 */
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        public static bool IsTrialMode { get { return isTrialMode; } }

        // No guide UI is ever shown.
        public static bool IsVisible { get { return false; } }

        // Signs in a local profile for each of the first paneCount player indices that has none.
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (int i = 0; i < paneCount && i < 4; i++)
            {
                if (Gamer.SignedInGamers[(PlayerIndex)i] == null)
                    Gamer.SignedInGamers.SignIn(new SignedInGamer((PlayerIndex)i));
            }
        }

        // The marketplace stand-in sells nothing: the game stays in trial mode.
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public readonly PlayerIndex PlayerIndex;
        public readonly GamerPrivileges Privileges = new GamerPrivileges();

        public SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }
    }

    public class GamerPrivileges
    {
        // A local profile may purchase.
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        // Null where nobody is signed in.
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                SignedInGamer gamer;
                gamers.TryGetValue(index, out gamer);
                return gamer;
            }
        }

        internal void SignIn(SignedInGamer gamer)
        {
            gamers[gamer.PlayerIndex] = gamer;
        }
    }
}
