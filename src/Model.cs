/*
 * Read-only holder for a tool name, which is set once in the constructor.
 */
namespace ModelLib
{
    public class Model
    {
        public Model(string toolName)
        {
            ToolName = toolName;
        }

        public string ToolName { get; }
    }
}
