// Stand-in for XNA 3.1's Xbox gamer services (Guide, signed-in gamers), which MonoGame lacks.
// No gamer is ever signed in; the storage device selector completes at once with a device.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // The callback runs inside this call, before the result reaches the caller; in XNA it
            // runs later, after the player has picked a device.
            var result = new CompletedResult(state, new StorageDevice());
            if (callback != null) callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        /// <summary>There is no on-screen keyboard: nothing was typed.</summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return null;
        }

        private class CompletedResult : IAsyncResult
        {
            public CompletedResult(object state, object value)
            {
                AsyncState = state;
                Value = value;
            }

            public object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    /// <summary>
    /// This component does nothing here, whereas the XNA component keeps gamer services running
    /// each update.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public class Gamer
    {
        private static readonly List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

        public string Gamertag { get; protected set; }

        public static IList<SignedInGamer> SignedInGamers { get { return signedInGamers; } }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; protected set; }
    }
}
