// Stand-in for the Facebook SDK (Facebook.Unity.FB): Init succeeds; ActivateApp is recorded.
namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>How many times the app was activated.</summary>
        public static int ActivateAppCount;

        static FB()
        {
            UnityEngine.PlayerLoop.Resetting += () => { IsInitialized = false; ActivateAppCount = 0; };
        }

        /// <summary>
        /// The callback runs at once and onHideUnity is never called, unlike the Facebook SDK.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            ActivateAppCount++;
        }
    }
}
