/*
 * Holds fixed lookup values: a list of six type names and two Simio object type names.
 */
namespace TeltaLix
{
    public static class Constants
    {
        public static string[] TypeList = {"bool", "int", "double", "string", "DateTime", "object"};

        public static class SimioObjectTypeNames
        {
            public const string ComplexGateway = "ComplexGateway";
            public const string Agent = "AgentBase";
        }
    }
}
