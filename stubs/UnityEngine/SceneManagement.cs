// Stand-in for Unity's scene manager: the build settings' list of scenes, each a method of
// example/ that builds the scene's objects; a load takes effect at the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex;
    }

    public static class SceneManager
    {
        public static readonly List<Action> scenes = new List<Action>();
        internal static int active, pending = -1;

        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        public static Scene GetActiveScene() => new Scene { buildIndex = active };
    }
}
