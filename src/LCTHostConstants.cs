/*
 * Names the host and its clients must agree on: the named semaphore, the base HTTP address and the
 * supported tool names.
 */
namespace Torlalor.LicenseConfigurationTool.ModelHost
{
    public static class LCTHostConstants
    {
        public const string HostSemaphoreName = "LCTModelHostSemaphore";

        public const string HostUri = "http://localhost:8733/LCTModelHost/";

        public static readonly string[] SupportedToolNames = new string[] { "ConfigurationTool", "ActivationTool" };
    }
}
