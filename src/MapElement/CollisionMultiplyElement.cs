/*
 * Map piece that, when another collider enters its trigger, first plays the outline effect from
 * the base class and then asks the element manager to act on a group of elements chosen by
 * CollisionType, passing its own Index and world position.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class CollisionMultiplyElement : TriggerElementBase
    {
        public CollisionMultiplyType CollisionType;

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            base.OnTriggerEnter2D(collision);

            switch (CollisionType)
            {
                case CollisionMultiplyType.Range:
                    ElementManager.CollisionRange(Index, transform.position);
                    break;
                case CollisionMultiplyType.RawColumn:
                    ElementManager.CollisionRawColumn(Index, transform.position);
                    break;
                case CollisionMultiplyType.Raw:
                    ElementManager.CollisionRaw(Index, transform.position);
                    break;
                case CollisionMultiplyType.Column:
                    ElementManager.CollisionColumn(Index, transform.position);
                    break;
                default:
                    // Any CollisionType value outside the four handled cases throws instead of
                    // being ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
