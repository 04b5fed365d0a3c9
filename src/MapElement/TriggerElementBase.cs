/*
 * Base for trigger map elements: it runs ElementBase's trigger handling first, then sets
 * IsTriggered, which nothing here resets.
 */
using Assets.Scripts.MapElement;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class TriggerElementBase : ElementBase
    {
        public bool IsTriggered { get; set; }

        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            base.OnTriggerEnter2D(collision);
            IsTriggered = true;
        }
    }
}
