// Plain stand-in for Unity's Canvas (namespace UnityEngine, shipped with the UI), written from what the game's scripts call.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour { }
}
