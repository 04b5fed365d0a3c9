/*
 * On contact, keeps the entering body's speed but sends it off at a random angle between 30° and
 * 150°, so the new velocity always points upward. The collider must carry a Rigidbody2D.
 */
using Assets.Scripts.MapElement;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    public class RandomVelocity : TriggerElementBase
    {
        protected override void OnTriggerEnter2D(Collider2D collision)
        {
            base.OnTriggerEnter2D(collision);
            Rigidbody2D collRig = collision.GetComponent<Rigidbody2D>();
            var speed = collRig.velocity.magnitude;
            var rad = UnityEngine.Random.Range(Mathf.PI / 6, Mathf.PI * 5 / 6);
            var cos = Mathf.Cos(rad);
            var sin = Mathf.Sin(rad);
            collRig.velocity = new Vector2(cos, sin) * speed;
        }
    }
}
