// The host's scene registry: one builder for each scene that Navigation names, plus Summit Session.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Each name is the key the engine loop looks a scene up by when it loads it; registering a
        /// name again replaces its builder, and a builder runs only when its scene loads.
        /// </summary>
        public static void RegisterAll()
        {
            EngineLoop.RegisterScene("Player Selector", PlayerSelector);
            EngineLoop.RegisterScene("Admin", Admin);
            EngineLoop.RegisterScene("BLE Management", BleManagement);
            // Scene name and builder name differ here: "Player Creation 2" is built by
            // PlayerCreation.
            EngineLoop.RegisterScene("Player Creation 2", PlayerCreation);
            EngineLoop.RegisterScene("Player Login", PlayerLogin);
            EngineLoop.RegisterScene("User Account", UserAccount);
            EngineLoop.RegisterScene("Session Selector", SessionSelectorScene);
            EngineLoop.RegisterScene("Endless Session Purple", EndlessSessionPurple);
            EngineLoop.RegisterScene("Summit Session", SummitSession);
        }
    }
}
