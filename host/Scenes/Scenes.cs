// The host's scene registry: one builder for each scene that Navigation names, plus Summit Session.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        public static void RegisterAll()
        {
            EngineLoop.RegisterScene("Player Selector", PlayerSelector);
            EngineLoop.RegisterScene("Summit Session", SummitSession);
        }
    }
}
