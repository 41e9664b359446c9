// Part of the stand-in for the Unity engine: UnityEngine.Assertions. The game only names the namespace
// (a `using`); none of its members is called.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
