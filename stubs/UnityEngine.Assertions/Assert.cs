// Plain stand-in for Unity's UnityEngine.Assertions namespace, which a script imports and does not call.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
