// Stand-in for the Unity engine: UnityEngine.Random, named by a using alias of the code (no member is called).
namespace UnityEngine
{
    public static class Random
    {
    }
}
