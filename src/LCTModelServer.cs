/*
 * WCF service that answers GetToolName by reading the name from the Model passed to its
 * constructor; the Single instance mode makes one object serve every call.
 */
using System.ServiceModel;
using ModelLib;

namespace Torlalor.LicenseConfigurationTool.ModelHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LCTModelServer : ILCTModelServer
    {
        private readonly Model model;

        public LCTModelServer(Model model)
        {
            this.model = model;
        }

        public string GetToolName()
        {
            return model.ToolName;
        }
    }
}
