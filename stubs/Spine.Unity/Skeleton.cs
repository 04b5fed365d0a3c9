// Stand-in for Spine's Unity runtime (Spine.Unity): skeleton renderers that draw nothing.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public void Initialize(bool overwrite) { }
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        public void Initialize(bool overwrite) { }
    }
}
