// Stand-in for the SpriteOutline renderer (CollisionCheck): an outline that draws nothing and
// keeps its colour and size.
using UnityEngine;

namespace CollisionCheck
{
    public class SpriteOutline : MonoBehaviour
    {
        public Color color = Color.white;
        public int outlineSize = 1;
    }
}
