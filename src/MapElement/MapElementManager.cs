/*
 * Runs the block board of a ball-shooting game on a 13 by 13 grid whose cells are this object's
 * child transforms, addressed by the flat index from GetIndex. Pending rows wait in a queue held
 * as two parallel int lists. Queued elements are spawned from the "MapElement" pool and tracked in
 * allElements. Each time shooting becomes possible, every element drops one row, a new row enters
 * at the top, and a copy of the board is kept as inactive clones for a one-step undo. Blocks,
 * bombs and power-ups call the public Despawn, Clear and Collision methods, which remove or weaken
 * blocks, chain into other bombs, and feed score, best score and unlock progress through reactive
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Ball;
using Assets.Scripts.Audio;
using Assets.Scripts.UI;
using Assets.Scripts.UI.UiBoxes;
using DG.Tweening;
using Spine.Unity;
using UniRx;
using UnityEngine;

namespace Assets.Scripts.MapElement
{
    /// <summary>
    /// Needs at least MAX_X * MAX_Y = 169 child transforms, since an element at board index i is
    /// placed at GetChild(i).position.
    /// </summary>
    public class MapElementManager : MonoBehaviour
    {
        /// <summary>
        /// Board width in columns; x runs from 1 to 13, and 13 is also the stride of one queue row
        /// and of one board row in the flat index.
        /// </summary>
        public const int MAX_X = 13;

        /// <summary>
        /// Board height in rows; y = 13 is the top row where new rows enter, and any element in y =
        /// 1 ends the game.
        /// </summary>
        public const int MAX_Y = 13;

        /// <summary>
        /// Pool for board elements and score tips; elements are spawned by their ElementType name,
        /// so every enum name used must exist as a prefab here.
        /// </summary>
        private PathologicalGames.SpawnPool elementPool;
        /// <summary>
        /// Pool for particle and animation effects.
        /// </summary>
        private PathologicalGames.SpawnPool effctPool;

        private GameController gameController;
        private WealthManager wealthManager;
        private AudioManager audioManager;

        /// <summary>
        /// Shown while some element sits in row y = 2, one drop from the losing row; isWarning
        /// remembers it was shown so it can be hidden once that row is clear.
        /// </summary>
        public GameObject warningTip;
        private bool isWarning;

        /// <summary>
        /// The five block shapes a generated row picks from uniformly, one pick per block column.
        /// </summary>
        private readonly List<ElementType> randomBlockType = new List<ElementType>()
        {
            ElementType.SquareBlock,
            ElementType.TriangleLeftDownBlock,
            ElementType.TriangleLeftUpBlock,
            ElementType.TriangleRightDownBlock,
            ElementType.TriangleRightUpBlock,
        };

        /// <summary>
        /// Power-ups a generated row may place in a free column; one of the four is picked
        /// uniformly.
        /// </summary>
        private readonly List<ElementType> randomElementType = new List<ElementType>
        {
            ElementType.CollisionRaw,
            ElementType.CollisionColumn,
            ElementType.CollisionRange,
            ElementType.RandomVelocity,
        };

        /// <summary>
        /// Live board: every spawned element not yet despawned. The despawn paths remove from it,
        /// so lookups by Index only find elements still in play.
        /// </summary>
        private readonly List<ElementBase> allElements = new List<ElementBase>();
        /// <summary>
        /// Undo snapshot: inactive clones of the board taken right after each drop. They are never
        /// in allElements and are returned to the pool at the next drop or new game.
        /// </summary>
        private readonly List<ElementBase> lastStepAllElements = new List<ElementBase>();
        private UiManager uiManager;
        public Action OnGameLose { get; set; }
        private GameUiBox gameUi;
        /// <summary>
        /// Score of the current game; every change can raise BestScore and pushes unlock progress.
        /// </summary>
        public ReactiveProperty<int> CurrentLevelScore { get; set; }
        public ReactiveProperty<int> BestScore { get; set; }
        /// <summary>
        /// Blocks broken through DespawnBlock in this game; drives the break-count unlock progress.
        /// </summary>
        public ReactiveProperty<int> CurrentLevelBreakBlock { get; set; }
        /// <summary>
        /// Drops taken this game; it adds to the HP of each new row, and every tenth value raises
        /// the level.
        /// </summary>
        public ReactiveProperty<int> CurrentStep { get; set; }

        /// <summary>
        /// Queue of pending rows, flat, 13 slots per row: slot x + 13 * row holds an ElementType
        /// cast to int, 0 meaning empty. blockHpList runs in parallel with the HP for block slots,
        /// so both lists are grown and shrunk together.
        /// </summary>
        private readonly List<int> blockTypeList = new List<int>();
        private readonly List<int> blockHpList = new List<int>();
        /// <summary>
        /// Used three ways: a level-up every 10 drops, 10 points per step of the turn's break
        /// multiplier, and a 1-in-10 chance of a power-up in a row.
        /// </summary>
        public const int LEVEL_UP_INTERVAL = 10;

        /// <summary>
        /// Filled rows at game start. The start code leaves 8 queue rows empty before them, so they
        /// land in the top five board rows, y = 9 to 13.
        /// </summary>
        private const int INIT_ELEMENT_RAW_COUNT = 5;

        /// <summary>
        /// Blocks broken in the current turn; reset at each drop and used as the score multiplier
        /// in DespawnBlock.
        /// </summary>
        private int breakBlockCount;

        /// <summary>
        /// Finds collaborators and builds the reactive score state. UniRx's ReactiveProperty sends
        /// its current value on subscribe, so each subscription below also runs once right away
        /// with the starting value.
        /// </summary>
        private void Awake()
        {
            gameController = FindObjectOfType<GameController>();
            wealthManager = FindObjectOfType<WealthManager>();
            audioManager = FindObjectOfType<AudioManager>();
            uiManager = FindObjectOfType<UiManager>();

            CurrentStep = new ReactiveProperty<int>();
            CurrentLevelScore = new IntReactiveProperty();
            CurrentLevelBreakBlock = new ReactiveProperty<int>();
            BestScore = new ReactiveProperty<int>(PlayerPrefs.GetInt("BestScore"));
            // Each new best is written straight to PlayerPrefs, so it is stored without a separate
            // save step.
            BestScore.Subscribe(best => { PlayerPrefs.SetInt("BestScore", best); });
            // The best only moves up: with a stored best of 500, scores up to 500 leave it alone,
            // and a score of 510 sets it to 510.
            CurrentLevelScore.Subscribe(score =>
            {
                if (score > BestScore.Value)
                {
                    BestScore.Value = score;
                }
            });

            // The score counts towards three ball unlocks; the break count below counts towards
            // three others, passing true where this passes false.
            CurrentLevelScore.Subscribe(score =>
            {
                wealthManager.SetBallUnlockProgress("circle12_1", score, false);
                wealthManager.SetBallUnlockProgress("circle12_2", score, false);
                wealthManager.SetBallUnlockProgress("circle12_3", score, false);
            });

            CurrentLevelBreakBlock.Subscribe(block =>
            {
                wealthManager.SetBallUnlockProgress("circle12_4", block, true);
                wealthManager.SetBallUnlockProgress("circle12_5", block, true);
                wealthManager.SetBallUnlockProgress("circle20_1", block, true);
            });
        }

        /// <summary>
        /// Runs after Awake, so gameController and uiManager are already set. The pools are fetched
        /// by name here, and the UI events then drive start, quit and undo.
        /// </summary>
        private void Start()
        {
            elementPool = PathologicalGames.PoolManager.Pools["MapElement"];
            effctPool = PathologicalGames.PoolManager.Pools["Effect"];

            // Each true value from IsCanShoot starts a new turn: the board drops and the undo
            // snapshot is retaken.
            gameController.IsCanShoot.Where(iscan => iscan).Subscribe(_ => { OnCanShot(); });
            // The cast throws unless the GameUi entry in the table is a GameUiBox.
            gameUi = (GameUiBox) uiManager.UiBoxTable[UiBoxType.GameUi];
            gameUi.OnGameStart += OnGameStart;
            gameUi.OnGameQuit += OnLastGameQuit;
            gameUi.OnReturnLastStep += ReturnLastStepState;
        }

        /// <summary>
        /// Undo swaps the live board for fresh clones of the snapshot. The snapshot itself stays,
        /// so repeated undos within a turn each give the board as it was after the last drop.
        /// Score, step and level are not touched.
        /// </summary>
        private void ReturnLastStepState()
        {
            // Before the first drop of a game there is no snapshot, so a new game is started
            // instead.
            if (lastStepAllElements.Count == 0)
            {
                OnGameStart();
                return;
            }

            // Backwards so RemoveAt does not shift elements still to visit. Elements go straight
            // back to the pool, without the emission effect that DespawnElement shows.
            for (var i = allElements.Count - 1; i >= 0; i--)
            {
                var ele = allElements[i];
                ele.IsDespawn = true;
                elementPool.Despawn(ele.transform);
                allElements.RemoveAt(i);
            }

            foreach (var lastStepAllElement in lastStepAllElements)
            {
                // CloneElement does not register its result, so each live clone is added to
                // allElements here.
                var ele = CloneElement(lastStepAllElement);
                allElements.Add(ele);
            }
        }

        /// <summary>
        /// Start of a turn. The board drops and the new row enters first, and only then is the
        /// snapshot taken, so undo returns to the board the player was about to shoot at.
        /// </summary>
        private void OnCanShot()
        {
            // Resets the per-turn multiplier so the first break of this turn scores 10 again.
            breakBlockCount = 0;

            MoveDownAllBlock();
            // The previous snapshot is returned first; clones already marked as despawned are
            // skipped so none goes back to the pool twice.
            foreach (var element in lastStepAllElements)
            {
                if (element.IsDespawn)
                {
                    continue;
                }

                element.IsDespawn = true;
                elementPool.Despawn(element.transform);
            }

            lastStepAllElements.Clear();

            foreach (var element in allElements)
            {
                var clone = CloneElement(element);
                // Deactivated so the snapshot is hidden and out of play; the clones stay out of
                // allElements.
                clone.gameObject.SetActive(false);
                lastStepAllElements.Add(clone);
            }
        }

        /// <summary>
        /// Spawns a copy of an element in the same board cell with the same type and index, and for
        /// a Block the same Num (HP). The clone is not added to allElements; callers decide whether
        /// it goes live or into the hidden snapshot.
        /// </summary>
        private ElementBase CloneElement(ElementBase element)
        {
            var trs = elementPool.Spawn(element.Type.ToString());

            trs.position = transform.GetChild(element.Index).position;
            var ele = trs.GetComponent<ElementBase>();
            ele.Type = element.Type;
            ele.Index = element.Index;
            ele.IsDespawn = false;

            // Only blocks carry HP; other elements need nothing beyond type and index.
            if (!(element is Block))
            {
                return ele;
            }

            var cloneEleBlock = (Block) ele;
            var block = (Block) element;
            cloneEleBlock.Num = block.Num;
            return ele;
        }

        /// <summary>
        /// Builds a full 13-row queue and spawns all of it at once. Rows 0 to 7 stay empty. Rows 8
        /// to 12 get HP = level + Random.Range(rb, rb + 3), with rb = row - 8, so higher rows are
        /// tougher: at level 1, row 8 gives HP 1 to 3 and row 12 gives HP 5 to 7.
        /// </summary>
        private void OnGameStart()
        {
            ClearLastGameElement();

            // Only the step restarts; the level held by wealthManager is not reset here, so row HP
            // continues from it.
            CurrentStep.Value = 0;

            // Rows must be appended in order. RandomAddTopElement appends 13 slots and writes at
            // offset 13 * raw, which is the new row only when the queue already holds exactly raw
            // rows.
            for (var raw = 0; raw < MAX_X; raw++)
            {
                if (raw < INIT_ELEMENT_RAW_COUNT + 3)
                {
                    for (var i = 0; i < MAX_Y; i++)
                    {
                        blockTypeList.Add(0);
                        blockHpList.Add(0);
                    }

                    continue;
                }

                var levelBase = wealthManager.CurrentLevel.Value;
                var rb = raw - (INIT_ELEMENT_RAW_COUNT + 3);
                var countRandom = UnityEngine.Random.Range(rb, rb + 3);
                var elementCount = levelBase + countRandom;

                RandomAddTopElement(elementCount, raw);
            }

            // Pops the queue from its end, so slot i becomes board index i and queue row r lands
            // on board row y = r + 1. The queue is empty after this loop, which MoveDownAllBlock
            // relies on.
            for (var i = MAX_Y * MAX_X - 1; i >= 0; i--)
            {
                var type = blockTypeList[i];
                var count = blockHpList[i];
                blockTypeList.RemoveAt(i);
                blockHpList.RemoveAt(i);
                if (type == 0)
                {
                    continue;
                }

                var ele = AddMapElement(i, (ElementType) type);
                // ElementType values below 200 are treated as Block types and get their HP; other
                // types are spawned without one.
                if (type < 200)
                {
                    var block = (Block) ele;
                    block.InitNum(count);
                }
            }
        }

        /// <summary>
        /// Returns the undo snapshot to the pool, resets score, counters, warning and both queue
        /// lists, and empties the board, so a new game starts from an empty queue.
        /// </summary>
        private void ClearLastGameElement()
        {
            foreach (var element in lastStepAllElements.Where(e => !e.IsDespawn))
            {
                element.IsDespawn = true;
                elementPool.Despawn(element.transform);
            }

            lastStepAllElements.Clear();
            breakBlockCount = 0;
            CurrentLevelScore.Value = 0;
            CurrentLevelBreakBlock.Value = 0;
            warningTip.SetActive(false);

            for (var i = allElements.Count - 1; i >= 0; i--)
            {
                var ele = allElements[i];
                elementPool.Despawn(ele.transform);
                allElements.RemoveAt(i);
            }

            blockHpList.Clear();
            blockTypeList.Clear();
        }

        /// <summary>
        /// Quitting only clears the board and queue; nothing is spawned until the next start.
        /// </summary>
        private void OnLastGameQuit()
        {
            ClearLastGameElement();
        }

        /// <summary>
        /// One turn of board progress. Triggered elements leave, everything else drops one row, and
        /// a new row is generated and placed in the top row. Then the step and possibly the level
        /// advance, and the board is checked for the warning and losing rows.
        /// </summary>
        private void MoveDownAllBlock()
        {
            // Backwards because DespawnElement removes the element at i from allElements.
            for (var i = allElements.Count - 1; i >= 0; i--)
            {
                var ele = allElements[i];

                // TriggerElementBase elements with IsTriggered set are removed instead of
                // dropping.
                if (ele is TriggerElementBase trigger && trigger.IsTriggered)
                {
                    DespawnElement(trigger.transform);
                    continue;
                }

                // Subtracting one row stride lowers y by one: index 30 (x 5, y 3) becomes 17 (x 5,
                // y 2).
                var newIndex = ele.Index - MAX_X;
                ele.Index = newIndex;

                // Index changes at once while the move is tweened over 0.3 seconds, so lookups by
                // Index see the new cell before the animation ends.
                ele.transform.DOMove(transform.GetChild(newIndex).position, 0.3f);
            }

            // The new row's HP grows with level and with drops taken so far: at level 2 and step
            // 7, its blocks get HP 9. Both values are read before the increments below.
            var count = wealthManager.CurrentLevel.Value + CurrentStep.Value;

            // Row 0, because the queue is empty here after OnGameStart or the previous drop, so
            // the 13 appended slots are row 0.
            RandomAddTopElement(count, 0);

            CurrentStep.Value++;

            // Every tenth drop (steps 10, 20, …) raises the level, which adds to the HP of later
            // rows.
            if (CurrentStep.Value % LEVEL_UP_INTERVAL == 0)
            {
                wealthManager.CurrentLevel.Value++;
            }

            // Pops slots 12 down to 0 of the single queued row and places slot i in the top row at
            // index 156 + i (x = i + 1, y = 13). Empty slots just leave the queue.
            for (var i = 12; i >= 0; i--)
            {
                // Stops placing once the queue is empty.
                if (blockTypeList.Count == 0)
                {
                    break;
                }

                var value = blockHpList[i];
                var type = blockTypeList[i];
                blockHpList.RemoveAt(i);
                blockTypeList.RemoveAt(i);
                if (type == 0)
                {
                    continue;
                }

                var index = MAX_Y * 12 + i;
                var ele = AddMapElement(index, (ElementType) type);
                // Same rule as at game start: types below 200 are blocks and get the row's HP.
                if (type < 200)
                {
                    var block = (Block) ele;
                    block.InitNum(value);
                }
            }

            // Board coordinates of everything on the board after the drop and the new row.
            var blockXys = allElements.Select(block => block.Index).Select(GetX_Y).ToList();


            // An element in row 1 shows the end screen. This is checked before row 2, so a board
            // that reached row 1 never only warns.
            if (blockXys.Any(xy => xy.y == 1)) //满了 结束
            {
                uiManager.ShowBox(UiBoxType.GameEndUi);
            }
            else if (blockXys.Any(xy => xy.y == 2))
            {
                // Row 2 is one drop from the losing row: the tip is shown and the warning sound
                // plays again on each drop that ends this way.
                warningTip.SetActive(true);
                isWarning = true;
                audioManager.Play(AudioPlayType.WarningTip, false);
            }
            else if (isWarning)
            {
                // Hidden only after it was shown and once no element is in row 1 or 2.
                warningTip.SetActive(false);
                isWarning = false;
            }
        }

        /// <summary>
        /// Appends one 13-slot row to the queue and fills queue row `raw`. It places 3–7 blocks
        /// (the max of Random.Range is exclusive) in distinct columns, all with HP countBase, plus
        /// one bomb in a column without a block, then pickups in columns left empty. Each loop can
        /// end because at most 7 of the 13 columns hold blocks and at most 11 hold anything.
        /// </summary>
        private void RandomAddTopElement(int countBase, int raw)
        {
            // Empty slots for the new row; every write below stays within slots 13 * raw to 13 *
            // raw + 12.
            for (var i = 0; i < MAX_X; i++)
            {
                blockTypeList.Add(0);
                blockHpList.Add(0);
            }

            var count = UnityEngine.Random.Range(3, 8);
            var indexList = new List<int>();
            var typeList = new List<ElementType>();

            // Picks distinct columns by retrying repeats; the parallel typeList keeps the shape
            // chosen for each column.
            while (indexList.Count < count)
            {
                var index = UnityEngine.Random.Range(0, MAX_X);

                if (indexList.Contains(index))
                {
                    continue;
                }

                indexList.Add(index);

                var ty = UnityEngine.Random.Range(0, randomBlockType.Count);
                var elementType = randomBlockType[ty];
                typeList.Add(elementType);
            }

            for (var i = 0; i < indexList.Count; i++)
            {
                // All blocks in one row share the same HP, countBase.
                blockTypeList[indexList[i] + MAX_X * raw] = (int) typeList[i];
                blockHpList[indexList[i] + MAX_X * raw] = countBase;
            }

            // The bomb gets no HP entry, so its slot's HP stays 0.
            int randomBombIndex;
            while (true)
            {
                randomBombIndex = UnityEngine.Random.Range(0, MAX_X);
                if (!indexList.Contains(randomBombIndex))
                {
                    break;
                }
            }

            blockTypeList[randomBombIndex + MAX_X * raw] = (int) ElementType.BombBlock;

            // Half of the rows also get a column bomb. Only block columns are excluded, so it can
            // land on the bomb's column and replace the bomb there.
            var isGenerateColumn = UnityEngine.Random.Range(0, 2) == 1;
            if (isGenerateColumn)
            {
                while (true)
                {
                    var ran = UnityEngine.Random.Range(0, MAX_X);
                    if (indexList.Contains(ran))
                    {
                        continue;
                    }

                    blockTypeList[ran + MAX_X * raw] = (int) ElementType.ColumnBombBlock;
                    break;
                }
            }

            // A collision or random-velocity power-up appears in roughly one row in ten. It avoids
            // both block columns and the bomb column.
            var isGenerateBlockUpgradeMagic =
                UnityEngine.Random.Range(0, LEVEL_UP_INTERVAL) == 0;

            while (isGenerateBlockUpgradeMagic)
            {
                var ran = UnityEngine.Random.Range(0, MAX_X);
                // Block and bomb columns are excluded but the column bomb's is not, so the
                // power-up can replace it.
                if (indexList.Contains(ran) || randomBombIndex == ran)
                {
                    continue;
                }

                var ty = UnityEngine.Random.Range(0, randomElementType.Count);
                var elementType = randomElementType[ty];

                blockTypeList[ran + MAX_X * raw] = (int) elementType;

                break;
            }

            // Every row gets a ball pickup, and half of the rows a coin pickup, each in a column
            // that the row leaves empty.
            AddInEmptyColumn(ElementType.AddBallElement, raw);
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                AddInEmptyColumn(ElementType.AddCoinElement, raw);
            }
        }

        /// <summary>
        /// Puts the element in a random column whose slot in queue row `raw` is still empty.
        /// </summary>
        private void AddInEmptyColumn(ElementType elementType, int raw)
        {
            while (true)
            {
                var ran = UnityEngine.Random.Range(0, MAX_X);
                // Emptiness is read from the queue itself, so this also avoids the bomb, column
                // bomb, power-up and any earlier pickup written to the row.
                if (blockTypeList[ran + MAX_X * raw] != 0)
                {
                    continue;
                }

                blockTypeList[ran + MAX_X * raw] = (int) elementType;
                break;
            }
        }


        /// <summary>
        /// Common removal path: marks the element, unregisters it, shows an emission effect where
        /// it was and returns it to the pool. A second call for the same element returns early,
        /// which keeps chained blasts and collision passes from handling one element twice. No
        /// score is given here.
        /// </summary>
        public void DespawnElement(Transform trs)
        {
            var ele = trs.GetComponent<ElementBase>();
            if (ele.IsDespawn)
            {
                return;
            }

            ele.IsDespawn = true;
            allElements.Remove(ele);

            // The effect takes the element's position before the element is despawned; the
            // coroutine returns it to the pool once its particle system stops.
            var emission = effctPool.Spawn("EmissionBlock");
            emission.position = trs.position;
            elementPool.Despawn(trs);
            StartCoroutine(DespawnEmission(emission));
        }

        /// <summary>
        /// The score grows within a turn: the n-th block broken this turn scores 10 * n, so three
        /// breaks give 10 + 20 + 30 = 60. A block that a chained blast already took counts once.
        /// </summary>
        public void DespawnBlock(Transform trs)
        {
            // Checked here, before DespawnElement, so an element already gone adds nothing to the
            // count or the score.
            if (trs.GetComponent<ElementBase>().IsDespawn)
            {
                return;
            }

            DespawnElement(trs);

            breakBlockCount++;
            // Game-wide break count, unlike breakBlockCount, which restarts each turn.
            CurrentLevelBreakBlock.Value++;
            var getScore = LEVEL_UP_INTERVAL * breakBlockCount;
            CurrentLevelScore.Value += getScore;
            // The score tip comes from the element pool and shows the points where the block was.
            var scoreTip = elementPool.Spawn("ScoreTip");
            scoreTip.position = trs.position;
            scoreTip.GetComponent<BlockScoreTip>().SetScore(getScore);
        }


        /// <summary>
        /// The bomb is despawned before its blast. That marks it and removes it from allElements,
        /// so a neighbouring bomb's blast cannot find it again and recurse back into it, and a
        /// blast whose list was taken before it went off does not set it off again.
        /// </summary>
        public void DespawnBomb(Transform trs, BombType type, int index)
        {
            if (trs.GetComponent<ElementBase>().IsDespawn)
            {
                return;
            }

            // The bomb is scored like a block before its blast, taking the next step of the turn's
            // multiplier.
            DespawnBlock(trs);
            switch (type)
            {
                case BombType.Range:
                    ClearRange(index, trs.position);
                    break;
                case BombType.RawColumn:
                    ClearRawColumn(index, trs.position);
                    break;
                case BombType.Raw:
                    ClearRaw(index, trs.position);
                    break;
                case BombType.Column:
                    ClearColumn(index, trs.position);
                    break;
                default:
                    // An unhandled BombType throws after the bomb has already been despawned and
                    // scored.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Destroys the blocks in the eight cells around index, scoring each through DespawnBlock
        /// and setting off neighbouring bombs through DespawnBomb. GetIndex gives -1 for off-board
        /// neighbours, and no element has that index, so a bomb at x = 1 has no left side and
        /// nothing wraps to the far column.
        /// </summary>
        public void ClearRange(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var top = GetIndex(xy.x, xy.y + 1);
            var down = GetIndex(xy.x, xy.y - 1);
            var left = GetIndex(xy.x - 1, xy.y);
            var right = GetIndex(xy.x + 1, xy.y);
            var leftUp = GetIndex(xy.x - 1, xy.y + 1);
            var rightUp = GetIndex(xy.x + 1, xy.y + 1);
            var leftDown = GetIndex(xy.x - 1, xy.y - 1);
            var rightDown = GetIndex(xy.x + 1, xy.y - 1);

            // All eight lookups happen before any removal. A neighbour taken meanwhile by a
            // chained blast is still held here, but DespawnBlock and DespawnBomb return early for
            // it. The as Block cast turns non-block elements into null, so they are left alone.
            var topBlock = allElements.FirstOrDefault(e => e.Index == top) as Block;
            var downBlock = allElements.FirstOrDefault(e => e.Index == down) as Block;
            var leftBlock = allElements.FirstOrDefault(e => e.Index == left) as Block;
            var rightBlock = allElements.FirstOrDefault(e => e.Index == right) as Block;
            var leftUpBlock = allElements.FirstOrDefault(e => e.Index == leftUp) as Block;
            var rightUpBlock = allElements.FirstOrDefault(e => e.Index == rightUp) as Block;
            var leftDownBlock = allElements.FirstOrDefault(e => e.Index == leftDown) as Block;
            var rightDownBlock = allElements.FirstOrDefault(e => e.Index == rightDown) as Block;


            // Unity's bool conversion for an Object: false for null or a destroyed object.
            if (topBlock)
            {
                if (topBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(topBlock.transform);
                }
            }

            if (downBlock)
            {
                if (downBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(downBlock.transform);
                }
            }

            if (leftBlock)
            {
                if (leftBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(leftBlock.transform);
                }
            }

            if (rightBlock)
            {
                if (rightBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(rightBlock.transform);
                }
            }

            if (leftUpBlock)
            {
                if (leftUpBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(leftUpBlock.transform);
                }
            }

            if (rightUpBlock)
            {
                if (rightUpBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(rightUpBlock.transform);
                }
            }

            if (leftDownBlock)
            {
                if (leftDownBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(leftDownBlock.transform);
                }
            }

            if (rightDownBlock)
            {
                if (rightDownBlock is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(rightDownBlock.transform);
                }
            }

            // Sound and effect play once per blast; the effect returns to its pool after 0.5
            // seconds.
            audioManager.Play(AudioPlayType.BombBlockExploded, false);

            var effect = effctPool.Spawn("BombRangeExploded");
            effect.position = pos;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Destroys every block in the bomb's row other than its own cell, chaining into bombs.
        /// ToList copies the matches first, because chained despawns remove elements from
        /// allElements during the loop.
        /// </summary>
        public void ClearRaw(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var blocks = allElements.Where(e =>
            {
                var i = GetX_Y(e.Index);
                return i.y == xy.y && i.x != xy.x;
            }).ToList();


            for (var j = blocks.Count - 1; j >= 0; j--)
            {
                // Only blocks are hit; other elements in the row stay.
                if (!(blocks[j] is Block block))
                {
                    continue;
                }

                if (block is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(block.transform);
                }
            }

            audioManager.Play(AudioPlayType.BombBlockExploded, false);

            var effect = effctPool.Spawn("BombHorizontalExploded");
            // Only y is kept, so the horizontal effect sits at world x = 0 and z = 0, at the
            // bomb's height.
            effect.position = Vector3.up * pos.y;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Column counterpart of ClearRaw: every block sharing the bomb's x, other than its own
        /// cell.
        /// </summary>
        public void ClearColumn(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var blocks = allElements.Where(e =>
            {
                var i = GetX_Y(e.Index);
                return i.x == xy.x && i.y != xy.y;
            }).ToList();

            for (var j = blocks.Count - 1; j >= 0; j--)
            {
                if (!(blocks[j] is Block block))
                {
                    continue;
                }

                if (block is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(block.transform);
                }
            }

            audioManager.Play(AudioPlayType.BombBlockExploded, false);

            var effect = effctPool.Spawn("BombVerticalExploded");
            // Only x is kept, so the vertical effect sits at world y = 0 and z = 0 on the bomb's
            // column.
            effect.position = Vector3.right * pos.x;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Row first, then column. The bomb's own cell is excluded from both, and the IsDespawn
        /// checks count a block reached by both passes only once.
        /// </summary>
        public void ClearRawColumn(int index, Vector3 pos)
        {
            ClearRaw(index, pos);
            ClearColumn(index, pos);
        }

        /// <summary>
        /// Takes one HP from every block in the row, other than the cell at index. Those that reach
        /// 0 break through the scoring and bomb-chaining path: a block at HP 3 ends at 2, and one
        /// at HP 1 breaks and scores.
        /// </summary>
        public void CollisionRaw(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var blocks = allElements.Where(e =>
            {
                var i = GetX_Y(e.Index);
                return i.y == xy.y && i.x != xy.x;
            }).ToList();

            for (var j = blocks.Count - 1; j >= 0; j--)
            {
                if (!(blocks[j] is Block block))
                {
                    continue;
                }

                // A block already despawned by a chain earlier in this loop still loses HP here,
                // but the despawn calls return early for it.
                block.Num--;

                if (block.Num > 0)
                {
                    continue;
                }

                if (block is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(block.transform);
                }
            }

            audioManager.Play(AudioPlayType.CollisionMultiply, false);
            var effect = effctPool.Spawn("MultiplyCollisionRaw");
            effect.position = Vector3.up * pos.y;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Column counterpart of CollisionRaw, hitting blocks that share x with the cell at index.
        /// </summary>
        public void CollisionColumn(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var blocks = allElements.Where(e =>
            {
                var i = GetX_Y(e.Index);
                return i.x == xy.x && i.y != xy.y;
            }).ToList();

            for (var j = blocks.Count - 1; j >= 0; j--)
            {
                if (!(blocks[j] is Block block))
                {
                    continue;
                }

                block.Num--;

                if (block.Num > 0)
                {
                    continue;
                }

                if (block is BombBlock bombBlock)
                {
                    DespawnBomb(bombBlock.transform, bombBlock.BombType, bombBlock.Index);
                }
                else
                {
                    DespawnBlock(block.transform);
                }
            }

            audioManager.Play(AudioPlayType.CollisionMultiply, false);
            var effect = effctPool.Spawn("MultiplyCollisionColumn");
            effect.position = Vector3.right * pos.x;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Column first, then row. Both skip the cell at index, so the cross hits each block once.
        /// </summary>
        public void CollisionRawColumn(int index, Vector3 pos)
        {
            CollisionColumn(index, pos);
            CollisionRaw(index, pos);
        }

        /// <summary>
        /// Takes one HP from each of the eight neighbouring blocks, with the same off-board rule as
        /// ClearRange. A block brought to 0 here leaves through DespawnElement, so it adds no score
        /// or break count, and a bomb removed this way sets off no blast.
        /// </summary>
        public void CollisionRange(int index, Vector3 pos)
        {
            var xy = GetX_Y(index);
            var top = GetIndex(xy.x, xy.y + 1);
            var down = GetIndex(xy.x, xy.y - 1);
            var left = GetIndex(xy.x - 1, xy.y);
            var right = GetIndex(xy.x + 1, xy.y);
            var leftUp = GetIndex(xy.x - 1, xy.y + 1);
            var rightUp = GetIndex(xy.x + 1, xy.y + 1);
            var leftDown = GetIndex(xy.x - 1, xy.y - 1);
            var rightDown = GetIndex(xy.x + 1, xy.y - 1);

            var topBlock = allElements.FirstOrDefault(e => e.Index == top) as Block;
            var downBlock = allElements.FirstOrDefault(e => e.Index == down) as Block;
            var leftBlock = allElements.FirstOrDefault(e => e.Index == left) as Block;
            var rightBlock = allElements.FirstOrDefault(e => e.Index == right) as Block;
            var leftUpBlock = allElements.FirstOrDefault(e => e.Index == leftUp) as Block;
            var rightUpBlock = allElements.FirstOrDefault(e => e.Index == rightUp) as Block;
            var leftDownBlock = allElements.FirstOrDefault(e => e.Index == leftDown) as Block;
            var rightDownBlock = allElements.FirstOrDefault(e => e.Index == rightDown) as Block;


            if (topBlock)
            {
                topBlock.Num--;
                // Uses <= 0, so a block already at 0 or below also leaves.
                if (topBlock.Num <= 0)
                {
                    DespawnElement(topBlock.transform);
                }
            }

            if (downBlock)
            {
                downBlock.Num--;
                if (downBlock.Num <= 0)
                {
                    DespawnElement(downBlock.transform);
                }
            }

            if (leftBlock)
            {
                leftBlock.Num--;
                if (leftBlock.Num <= 0)
                {
                    DespawnElement(leftBlock.transform);
                }
            }

            if (rightBlock)
            {
                rightBlock.Num--;
                if (rightBlock.Num <= 0)
                {
                    DespawnElement(rightBlock.transform);
                }
            }

            if (leftUpBlock)
            {
                leftUpBlock.Num--;
                if (leftUpBlock.Num <= 0)
                {
                    DespawnElement(leftUpBlock.transform);
                }
            }

            if (rightUpBlock)
            {
                rightUpBlock.Num--;
                if (rightUpBlock.Num <= 0)
                {
                    DespawnElement(rightUpBlock.transform);
                }
            }

            if (leftDownBlock)
            {
                leftDownBlock.Num--;
                if (leftDownBlock.Num <= 0)
                {
                    DespawnElement(leftDownBlock.transform);
                }
            }

            if (rightDownBlock)
            {
                rightDownBlock.Num--;
                if (rightDownBlock.Num <= 0)
                {
                    DespawnElement(rightDownBlock.transform);
                }
            }

            audioManager.Play(AudioPlayType.CollisionMultiply, false);

            var effect = effctPool.Spawn("MultiplyCollisionRange");
            effect.position = pos;
            effctPool.Despawn(effect, 0.5f);
        }

        /// <summary>
        /// Checks every frame while the particle system plays, then returns the effect to its pool;
        /// the effect needs a ParticleSystem on its root transform.
        /// </summary>
        private IEnumerator DespawnEmission(Transform emission)
        {
            var particle = emission.GetComponent<ParticleSystem>();

            yield return new WaitWhile(() => particle.isPlaying);

            effctPool.Despawn(emission);
        }

        /// <summary>
        /// Takes 40 percent of each block's HP, rounded down, but at least 1. HP 7 loses 2 and ends
        /// at 5, HP 2 loses 1 and ends at 1, and HP 1 loses 1 and the block leaves through
        /// DespawnElement, without score or bomb blast.
        /// </summary>
        public void ThunderSubAllBlock()
        {
            audioManager.Play(AudioPlayType.Thunder, false);
            var tip = effctPool.Spawn("ThunderTip");
            // Rebuilds the Spine skeleton so the reused tip starts its animation fresh; the tip
            // goes back to the pool after 1 second.
            tip.GetComponent<SkeletonAnimation>().Initialize(true);
            effctPool.Despawn(tip, 1f);
            // Backwards because DespawnElement removes from allElements.
            for (var i = allElements.Count - 1; i >= 0; i--)
            {
                var ele = allElements[i] as Block;
                if (!ele)
                {
                    continue;
                }

                var value = (int) (ele.Num * 0.4f);
                if (value == 0)
                {
                    value = 1;
                }

                ele.Num -= value;
                if (ele.Num > 0)
                {
                    continue;
                }

                DespawnElement(ele.transform);
            }
        }

        /// <summary>
        /// Coordinates are 1-based, so (1, 1) is index 0.
        /// </summary>
        public void AddMapElement(int x, int y, ElementType elementType)
        {
            AddMapElement(GetIndex(x, y), elementType);
        }

        /// <summary>
        /// Spawns by enum name, places the element at its child cell and registers it in
        /// allElements. For blocks the caller still sets HP, so the element is returned for
        /// casting.
        /// </summary>
        public ElementBase AddMapElement(int index, ElementType elementType)
        {
            var trs = elementPool.Spawn(elementType.ToString());

            trs.position = transform.GetChild(index).position;
            var ele = trs.GetComponent<ElementBase>();

            ele.Type = elementType;

            ele.Index = index;
            allElements.Add(ele);
            ele.IsDespawn = false;

            return ele;
        }

        /// <summary>
        /// Maps 1-based (x, y) to a flat index, row by row: (1, 1) gives 0, (3, 2) gives 15 and
        /// (13, 13) gives 168. Out-of-range coordinates give -1, which matches no element in the
        /// neighbour lookups.
        /// </summary>
        public static int GetIndex(int x, int y)
        {
            if (x < 1 || x > MAX_X || y < 1 || y > MAX_Y)
            {
                return -1;
            }

            return (y - 1) * MAX_X + (x - 1);
        }

        /// <summary>
        /// Inverse of GetIndex for 0 to 168: 15 gives (15 % 13 + 1, 15 / 13 + 1) = (3, 2).
        /// </summary>
        public static Vector2Int GetX_Y(int index)
        {
            return new Vector2Int(index % MAX_X + 1, index / MAX_X + 1);
        }
    }
}
