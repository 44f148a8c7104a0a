// Stand-in for the JsonFx package (not served here): the entities only name its namespace, JsonUtility does the work.
namespace JsonFx.Json
{
    internal static class Placeholder
    {
    }
}
