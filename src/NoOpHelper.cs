namespace PayloadDecryption
{
    internal static class NoOpHelper
    {
        // A no-op: it decodes nothing and lets the host start.
        internal static bool TryDecryptResource(int index)
        {
            return true;
        }
    }
}
