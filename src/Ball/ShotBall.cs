/*
 * Each ball launches with an impulse and keeps its speed from decaying. On entering a trigger
 * tagged triggerWall, it hands itself to the GameController's recall. The despawn flag doubles as
 * a collider switch, so a returning ball no longer collides.
 */
using UnityEngine;

namespace Assets.Scripts.Ball
{
    public class ShotBall : MonoBehaviour
    {
        private float forceSqrLen;
        private Rigidbody2D rig;
        private GameController gameController;
        private Collider2D ballCollider;
        private bool isDespawn;

        /// <summary>
        /// 是否已回收
        /// </summary>
        public bool IsDespawn
        {
            get
            {
                return isDespawn;
            }
            set
            {
                isDespawn = value;
                if (!ballCollider)
                {
                    ballCollider = GetComponent<Collider2D>();
                }
                ballCollider.enabled = !isDespawn;
            }
        }

        private void Start()
        {
            gameController = FindObjectOfType<GameController>();
            rig = GetComponent<Rigidbody2D>();
        }

        private void FixedUpdate()
        {
            // If squared speed falls more than 100 below the launch value, the velocity is
            // rescaled to launch speed; e.g. force 20 (squared 400) means a ball slower than √300
            // ≈ 17.3 is reset to speed 20.
            if (rig.velocity.sqrMagnitude < forceSqrLen - 100)
            {
                rig.velocity = rig.velocity.normalized * Mathf.Sqrt(forceSqrLen);
            }
        }

        /// <summary>
        /// 增加球的力道
        /// </summary>
        /// <param name="force"></param>
        public void AddForce(Vector2 force)
        {
            if (!rig)
            {
                rig = GetComponent<Rigidbody2D>();
            }
            rig.AddForce(force, ForceMode2D.Impulse);
            // Kept for the speed floor in FixedUpdate; until AddForce runs it is 0, and the floor
            // check can never pass.
            forceSqrLen = force.sqrMagnitude;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.tag == "triggerWall")
            {
                gameController.DespawnABall(transform);
            }
        }
    }
}
