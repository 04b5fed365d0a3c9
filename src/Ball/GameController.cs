/*
 * Runs the shooting loop. Dragging aims a dotted guide from the shoot point, and releasing fires
 * the current ball count in a stream. The round ends once every launched ball has been recalled.
 * Balls come from and return to the "Ball" pool and are tracked in one list, and only an empty
 * list re-enables shooting. The first ball to reach the trigger wall moves the shoot point to its
 * x, and later returns slide to that point. Ball count and shooting availability are reactive
 * properties. A snapshot of count and shoot point is taken after each round so the UI can undo
 * back to it.
 */
using Assets.Scripts.UI;
using Assets.Scripts.UI.UiBoxes;
using DG.Tweening;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Ball
{
    public class GameController : MonoBehaviour, IDragHandler,
        IEndDragHandler
    {
        /// <summary>
        /// Every ball in play, whether flying or sliding back; ShootBallYield waits for this list
        /// to empty.
        /// </summary>
        private readonly List<ShotBall> allShotBalls = new List<ShotBall>();
        private SpawnPool ballPool;
        private SpawnPool effectPool;
        private Vector3 aimStartPos;
        public Transform aimTip;
        /// <summary>
        /// Balls added by AddTempBall during the current round; they raise the live count but are
        /// subtracted at round end, so they last one round.
        /// </summary>
        int addTempBallCount;
        /// <summary>
        /// Ball count and shoot point saved at each round end and restored by ReturnLastStepState.
        /// </summary>
        int lastStepBallCount;
        Vector3 lastShootPoint;
        /// <summary>
        /// True from each shot until the first ball is recalled, which relocates the shoot point.
        /// </summary>
        bool isFirstDespawn;
        /// <summary>
        /// Unit launch direction set by MoveAimGuide and read by ShootBallYield.
        /// </summary>
        Vector2 forceDirction;
        private UiManager uiManager;
        private WealthManager wealthManager;

        /// <summary>
        /// 射球位置
        /// </summary>
        public Vector3 ShootPoint
        {
            get
            {
                return aimTip.position;
            }
            private set
            {
                aimTip.position = value;
            }
        }

        /// <summary>
        /// 当前使用的球
        /// </summary>
        public string UseBallName { get; set; }

        /// <summary>
        /// 当前是否可以射球
        /// </summary>
        public ReactiveProperty<bool> IsCanShoot { get; set; }

        /// <summary>
        /// 当前可以立即射球的数量
        /// </summary>
        public ReactiveProperty<int> CanShotBallCount { get; set; }

        private void Awake()
        {
            uiManager = FindObjectOfType<UiManager>();
            wealthManager = FindObjectOfType<WealthManager>();

            IsCanShoot = new ReactiveProperty<bool>();
            CanShotBallCount = new ReactiveProperty<int>();
        }

        private void Start()
        {
            ballPool = PoolManager.Pools["Ball"];
            effectPool = PoolManager.Pools["Effect"];
            var gameUiBox = (GameUiBox)uiManager.UiBoxTable[UiBoxType.GameUi];
            gameUiBox.OnGameStart += OnBeginPlay;
            gameUiBox.OnGameQuit += OnQuitGame;
            gameUiBox.OnReturnLastStep += ReturnLastStepState;
            // The aim tip's scene position is kept as the start point that each new game returns
            // to.
            aimStartPos = ShootPoint;
        }

        private void OnBeginPlay()
        {
            // The ball used is the first entry whose state value is 2; LINQ First throws if no
            // entry has that value.
            UseBallName = wealthManager.BallStateDictionary.First(state => state.Value == 2).Key;
            IsCanShoot.Value = true;

            DespawnLastGameBall();

            // Temp balls of a round left without shooting do not carry over.
            addTempBallCount = 0;
            CanShotBallCount.Value = wealthManager.CurrentBallCount.Value;
            // The shoot point and the undo snapshot are reset 0.2 s later, in LateInitBallCount.
            StartCoroutine(LateInitBallCount());
            aimTip.gameObject.SetActive(true);
            aimTip.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("BallTexture/" + UseBallName);
        }

        /// <summary>
        /// Stops a running shot and returns every ball still flagged active to the pool at once;
        /// balls already flagged as despawned are sliding back and are left to their tween
        /// callbacks.
        /// </summary>
        private void DespawnLastGameBall()
        {
            if (shootCoroutine != null)
            {
                StopCoroutine(shootCoroutine);
            }
            for (int i = allShotBalls.Count - 1; i >= 0; i--)
            {
                var ball = allShotBalls[i];
                if (ball.IsDespawn)
                {
                    continue;
                }
                ball.IsDespawn = true;
                allShotBalls.Remove(ball);
                ballPool.Despawn(ball.transform);
            }
        }

        private void OnQuitGame()
        {
            DespawnLastGameBall();
            aimTip.gameObject.SetActive(false);

            IsCanShoot.Value = false;
        }

        IEnumerator LateInitBallCount()
        {
            yield return new WaitForSeconds(0.2f);
            ShootPoint = aimStartPos;
            lastStepBallCount = CanShotBallCount.Value;
            lastShootPoint = aimStartPos;
        }

        /// <summary>
        /// 移动瞄准器
        /// </summary>
        /// <param name="angle"></param>
        public void MoveAimGuide(float angle)
        {
            // Degrees become radians. x = -cos makes 0° point left and 180° right, and y is taken
            // positive so the aim always points upward; e.g. 90° gives (0, 1).
            var degree = angle / 180 * Mathf.PI;
            var x = -Mathf.Cos(degree);
            var y = Mathf.Sqrt(1 - x * x);
            var direction = new Vector2(x, y);
            var filter = new ContactFilter2D() { useTriggers = false };
            var hits = new RaycastHit2D[1];
            // A single-hit raycast that ignores triggers finds the nearest surface in the aim
            // direction.
            Physics2D.Raycast(ShootPoint, direction, filter, hits);
            var hit = hits[0];
            var point = hit.point;
            float mag = (point - (Vector2)ShootPoint).magnitude;

            var doubleProjection = 2 * Vector2.Dot((point - (Vector2)ShootPoint), hit.normal) * hit.normal; //入射线向量在集合平面法线上的投影向量的两倍
            // Reflection r = d - 2(d·n)n gives the bounce direction for guide dots beyond the hit
            // point.
            var reflectVector = (point - (Vector2)ShootPoint) - doubleProjection;
            var force = (point - (Vector2)ShootPoint).normalized;
            var reflectDirection = reflectVector.normalized;
            forceDirction = force;
            // Child dots are spaced 0.3 units apart; dots within the hit distance lie on the
            // incoming ray, and later ones restart from the hit point along the reflection.
            for (int i = 0; i < aimTip.childCount; i++)
            {
                var tf = aimTip.GetChild(i);
                var item = force * 0.3f * (i + 1);

                if (item.magnitude > mag)//瞄准器进入方块区域之后
                {
                    // offset counts the dots that fit before the hit; e.g. mag 1.0 gives offset 3,
                    // so dot index 3 (at 1.2 along the ray) is placed 0.3 past the hit along the
                    // reflection.
                    var offset = (int)(mag / 0.3f);
                    item = reflectDirection * 0.3f * (i + 1 - offset);
                    tf.position = point + item;
                }
                else
                {
                    tf.position = (Vector2)ShootPoint + item;
                }

            }
        }

        /// <summary>
        /// 射球
        /// </summary>
        public void ShootBall()
        {
            if (!IsCanShoot.Value)
            {
                return;
            }
            // Armed here so the first ball back this round sets the new shoot point.
            isFirstDespawn = true;
            IsCanShoot.Value = false;
            // The enumerator is stored so undo, new game and recall can stop it.
            shootCoroutine = ShootBallYield();
            StartCoroutine(shootCoroutine);
        }

        private IEnumerator shootCoroutine;
        public IEnumerator ShootBallYield()
        {
            // Position and count are captured once, so every ball in the stream starts from the
            // same point even if the first return moves the shoot point; one ball leaves every
            // 0.05 s, and each lowers the count by one.
            var shotPosition = ShootPoint;
            int shotCount = CanShotBallCount.Value;
            for (int i = 0; i < shotCount; i++)
            {
                var ball = SpawnABall(shotPosition);
                ball.AddForce(forceDirction * 20);
                CanShotBallCount.Value--;
                yield return new WaitForSeconds(0.05f);
            }
            // Includes balls spawned by pickups through SpawnABall, since they join the same list.
            yield return new WaitUntil(() => allShotBalls.Count == 0);
            IsCanShoot.Value = true;

            // Temp balls are removed after all balls have come back and been counted; e.g. with 10
            // balls and AddTempBall(2), the count peaks at 12 and settles at 10.
            if (addTempBallCount > 0)
            {
                CanShotBallCount.Value -= addTempBallCount;
                addTempBallCount = 0;
            }
            lastStepBallCount = CanShotBallCount.Value;
            lastShootPoint = ShootPoint;
        }

        /// <summary>
        /// 还原上一步游戏球的状态
        /// </summary>
        private void ReturnLastStepState()
        {
            // Undo restores the saved shoot point, stops a running shot and sends every active
            // ball straight to the pool without counting it; the count is set 0.2 s later from the
            // snapshot plus pending temp balls.
            ShootPoint = lastShootPoint;
            if (shootCoroutine != null)
            {
                StopCoroutine(shootCoroutine);
            }
            //球池还原上一步的状态
            for (int i = allShotBalls.Count - 1; i >= 0; i--)
            {
                var ball = allShotBalls[i];
                if (ball.IsDespawn)
                {
                    continue;
                }
                ball.IsDespawn = true;
                ballPool.Despawn(ball.transform);
                allShotBalls.RemoveAt(i);
            }
            StartCoroutine(DelayToShotBallCount());
        }

        IEnumerator DelayToShotBallCount()
        {
            yield return new WaitForSeconds(0.2f);
            CanShotBallCount.Value = lastStepBallCount + addTempBallCount;
        }

        /// <summary>
        /// 生成一个球
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public ShotBall SpawnABall(Vector3 pos)
        {
            // Clearing IsDespawn also re-enables the ball's collider before it joins the live
            // list.
            var ball = ballPool.Spawn(UseBallName);
            var shotBall = ball.GetComponent<ShotBall>();
            shotBall.IsDespawn = false;
            ball.position = pos;
            allShotBalls.Add(shotBall);
            return shotBall;
        }

        /// <summary>
        /// 回收一个球
        /// </summary>
        /// <param name="trs"></param>
        public void DespawnABall(Transform trs)
        {
            // The first ball back after a shot moves the shoot point horizontally to where it
            // landed, keeping the height.
            if (isFirstDespawn)
            {
                ShootPoint = new Vector3(trs.position.x, ShootPoint.y);
                isFirstDespawn = false;
            }
            var shotBall = trs.GetComponent<ShotBall>();
            // Repeat calls for a ball that is already returning are ignored.
            if (shotBall.IsDespawn)
            {
                return;
            }
            shotBall.IsDespawn = true;
            // The ball slides to the shoot point over 0.2 s. Only then does it leave the list,
            // return to the pool and add one to the count, so the round end waits for the slide.
            var tweener = trs.DOMove(ShootPoint, 0.2f);
            tweener.OnComplete(() =>
            {
                allShotBalls.Remove(shotBall);
                ballPool.Despawn(trs);
                CanShotBallCount.Value++;
            });
        }

        /// <summary>
        /// 收回所有的球
        /// </summary>
        public void TakeBackAllBall()
        {
            // Recall stops the stream and starts the slide-back of every live ball, and shooting
            // unlocks at once without waiting for them.
            StopCoroutine(shootCoroutine);
            for (int i = allShotBalls.Count - 1; i >= 0; i--)
            {
                var ball = allShotBalls[i];
                DespawnABall(ball.transform);
            }
            IsCanShoot.Value = true;

            // The stopped coroutine never reaches its tail, so temp-ball removal and the snapshot
            // happen here instead.
            if (addTempBallCount > 0)
            {
                CanShotBallCount.Value -= addTempBallCount;
                addTempBallCount = 0;
            }

            // The recalled balls are still sliding back and count once they land.
            lastStepBallCount = CanShotBallCount.Value + allShotBalls.Count;
            lastShootPoint = ShootPoint;
        }

        /// <summary>
        /// 在射球点增加一个临时的球
        /// </summary>
        public void AddTempBall(int count)
        {
            // The effect is despawned after 1 s. Both the live count and the temp tally rise, so
            // the round end can take the extra balls back off.
            var addBallRotate = effectPool.Spawn("AddBallRotate");
            effectPool.Despawn(addBallRotate, 1);
            addBallRotate.position = ShootPoint;
            addTempBallCount += count;
            CanShotBallCount.Value += count;
        }

        public void OnDrag(PointerEventData eventData)
        {
            var pos = eventData.pointerCurrentRaycast.worldPosition;
            var dir = (Vector2)(pos - ShootPoint);
            // The angle from the left axis is clamped to 5–175°, which keeps the aim off
            // horizontal. Vector2.Angle is unsigned, so dragging below the shoot point mirrors the
            // aim into the upper half.
            var angle = Vector2.Angle(Vector2.left, dir);
            angle = Mathf.Clamp(angle, 5, 175);
            MoveAimGuide(angle);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The guide dots collapse back onto the aim tip before firing.
            for (int i = 0; i < aimTip.childCount; i++)
            {
                aimTip.GetChild(i).localPosition = Vector3.zero;
            }

            ShootBall();
        }
    }
}
