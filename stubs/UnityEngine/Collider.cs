// Stand-in for Unity's colliders: plain value holders (the game's hits are distance checks).
namespace UnityEngine
{
    public class Collider : Component { }

    public sealed class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public sealed class SphereCollider : Collider { }

    public sealed class BoxCollider : Collider { }
}
