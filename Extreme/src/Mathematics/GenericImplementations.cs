/*
 * Offers an extension method that registers the open generic GenericCoreProvider<> type with a
 * ProviderManager.
 */
using Extreme.Providers;

namespace Extreme.Mathematics
{
    public static class GenericImplementations
    {
        public static void RegisterGenericProvider(this ProviderManager providerManager)
        {
            providerManager.RegisterGenericProviderType(typeof(GenericCoreProvider<>));
        }
    }
}
