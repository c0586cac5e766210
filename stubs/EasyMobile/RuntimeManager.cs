// Stand-in for the EasyMobile runtime manager: initializing it loads the in-app purchase catalog.
namespace EasyMobile
{
    public static class RuntimeManager
    {
        static bool bInitialized;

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
        }
    }
}
