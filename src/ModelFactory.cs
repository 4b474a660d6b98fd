/*
 * Builds a new Model for the given tool name on each call, with nothing cached.
 */
namespace ModelLib
{
    public static class ModelFactory
    {
        public static Model GetModelInstance(string toolName)
        {
            return new Model(toolName);
        }
    }
}
