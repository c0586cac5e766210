// Stand-in for the EasyMobile runtime manager: initializing it loads the in-app purchase catalog and, as
// the SDK's automatic initialization does, signs in to game services with the host's answer a moment
// later (from a runtime object, once the scene has started and its player stands).
using UnityEngine;

namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool bInitialized;

        // The sign-in answer takes this long to arrive, as the real one is asynchronous.
        const float fSignInSeconds = 0.5f;

        public static bool IsInitialized()
        {
            return bInitialized;
        }

        public static void Init()
        {
            if (bInitialized)
                return;
            bInitialized = true;
            InAppPurchasing.Initialize();
            new GameObject("EasyMobile").AddComponent<AutoSignIn>();
        }

        sealed class AutoSignIn : MonoBehaviour
        {
            void Start()
            {
                Invoke("SignIn", fSignInSeconds);
            }

            void SignIn()
            {
                GameServices.Init();
            }
        }
    }
}
