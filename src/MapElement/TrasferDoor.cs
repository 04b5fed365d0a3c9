/*
 * Moves whatever enters the trigger to the position of the exit door, which is the first
 * TrasferDoor in the scene with IsOut set. That door is looked up on the first contact and cached
 * in outDoor.
 */
using Assets.Scripts.MapElement;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class TrasferDoor : TriggerElementBase
    {
        [Tooltip("是否是出口")]
        public bool IsOut = false;

        private Transform outDoor;

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            if (!outDoor)
            {
                var doors = FindObjectsOfType<TrasferDoor>();
                foreach (var door in doors)
                {
                    if (!door.IsOut) continue;
                    outDoor = door.transform;
                    break;
                }
            }

            // Unlike the other trigger elements, this handler skips the base handler, so
            // IsTriggered is never set. If the scene has no exit door, outDoor stays null and this
            // line throws.
            collision.transform.position = outDoor.position;
        }
    }
}
