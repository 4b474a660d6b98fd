/*
 * WCF service contract whose one operation returns a tool name as a string.
 */
using System.ServiceModel;

namespace Torlalor.LicenseConfigurationTool.ModelHost
{
    [ServiceContract]
    public interface ILCTModelServer
    {
        [OperationContract]
        string GetToolName();
    }
}
