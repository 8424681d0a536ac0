// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain stand-in, not the real library; no network.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    /// <summary>Init always succeeds at once; ActivateApp prints.</summary>
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            Debug.Log("[facebook] initialized");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("[facebook] app activated");
        }
    }
}
