// Stand-in for Unity's rendering components and assets: nothing is drawn; they hold what the game sets.
using System;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
        public Texture texture;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteMaskInteraction maskInteraction;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Animator : Behaviour
    {
        /// <summary>The state last played.</summary>
        public string state;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Here main is a plain struct field, so edits to a copy (var m = ps.main) are lost; in
        /// Unity such a copy still writes through to the system.
        /// </summary>
        public MainModule main = new MainModule { duration = 1f, startLifetimeMultiplier = 1f };
        public bool isPlaying;

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        [Serializable]
        public struct MainModule
        {
            public float startDelayMultiplier;
            public float duration;
            public float startLifetimeMultiplier;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = PlayerLoop.SceneName };
        }
    }
}
