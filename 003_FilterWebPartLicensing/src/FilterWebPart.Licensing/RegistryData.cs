/*
 * Holds the registry paths for the product's settings and its per-host license values.
 */
namespace FilterWebPart.Licensing
{
    internal static class RegistryData
    {
        public const string appKey = @"SOFTWARE\ZenvoVio\Filter WebPart";
        public const string appHostsKey = @"SOFTWARE\ZenvoVio\Filter WebPart\Hosts";
    }
}
