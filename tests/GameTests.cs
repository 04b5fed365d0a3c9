using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Audio;
using Assets.Scripts.Ball;
using Assets.Scripts.MapElement;
using Assets.Scripts.Tools;
using Assets.Scripts.UI;
using Assets.Scripts.UI.UiBoxes;
using Example;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test plays on the scene the start builds, with a fixed seed and its own PlayerPrefs file.
    /// The shoot point is (0, -6); cell (x, y) lies at (x - 7, y - 6), so cell (7, 5) is straight up.
    /// </summary>
    public class GameTests : IDisposable
    {
        /// <summary>
        /// A new temporary file per test: xUnit makes a fresh instance of the class for each test,
        /// so no test sees another test's saved values.
        /// </summary>
        private readonly string prefs = Path.GetTempFileName();

        public GameTests()
        {
            // Must be set before Host.Build, so that the scene built next reads and writes this
            // file and not one left by an earlier test.
            PlayerPrefs.FilePath = prefs;
            Host.Build(7);
        }

        /// <summary>
        /// xUnit calls this after each test, and it removes that test's PlayerPrefs file.
        /// </summary>
        public void Dispose() => File.Delete(prefs);

        private static T Find<T>() where T : Component => Object.FindObjectOfType<T>();
        private static WealthManager Wealth => Find<WealthManager>();
        private static GameController Controller => Find<GameController>();
        private static MapElementManager Manager => Find<MapElementManager>();
        /// <summary>
        /// UiManager keeps one box per UiBoxType in UiBoxTable.
        /// </summary>
        private static UiBoxBase Box(UiBoxType type) => Find<UiManager>().UiBoxTable[type];
        /// <summary>
        /// Looks only at the box's own active flag (activeSelf), not at whether its parents are
        /// active.
        /// </summary>
        private static bool Shown(UiBoxType type) => Box(type).gameObject.activeSelf;
        private static string Text(UiBoxType type, string path) => Box(type).transform.Find(path).GetComponent<Text>().text;
        /// <summary>
        /// Gives null when no Block holds the cell's index, which is how the tests check that a
        /// block was broken.
        /// </summary>
        private static Block BlockAt(int x, int y) => Host.Board().OfType<Block>().FirstOrDefault(b => b.Index == MapElementManager.GetIndex(x, y));

        private static void StartRound()
        {
            Assert.True(Host.Click("Start"));
            // Gives the round half a second of engine time before the test reads the board.
            Engine.Run(0.5f);
        }

        /// <summary>Starts a round on an empty board.</summary>
        private static void StartEmpty()
        {
            StartRound();
            // The board is copied with ToList first, so that despawning elements does not change
            // the sequence being walked.
            foreach (var element in Host.Board().ToList()) Manager.DespawnElement(element.transform);
        }

        private static ElementBase Put(int x, int y, ElementType type, int num = 0)
        {
            var element = Manager.AddMapElement(MapElementManager.GetIndex(x, y), type);
            // Only a positive num sets a count, so pieces put with the default 0, such as bombs,
            // pickups and doors, are never cast to Block.
            if (num > 0) ((Block)element).InitNum(num);
            return element;
        }

        private static void Until(Func<bool> done)
        {
            // Steps one frame at a time, at most 250, and stops as soon as the condition holds;
            // the final assert fails the test if it never did.
            for (var i = 0; i < 250 && !done(); i++) Engine.Frame();
            Assert.True(done());
        }

        private static void Shoot(float x, float y, float seconds)
        {
            // (x, y) is the world point dragged to: from the shoot point (0, -6), a drag to (0, 0)
            // aims straight up column 7, and a drag to (-3, 0) aims up and to the left.
            Assert.True(Host.Drag(x, y));
            Assert.True(Host.Release());
            Engine.Run(seconds);
        }

        [Fact]
        public void ProgramStartShowsTheMainMenuOverALaidOutBoard()
        {
            Assert.True(Shown(UiBoxType.MainUi));
            Assert.False(Shown(UiBoxType.GameUi));
            Assert.True(Input.backButtonLeavesApp);
            var camera = Find<Camera>();
            // The orthographic size is half the view's height, so this size makes the view 7.1964
            // units wide whatever the aspect: 2 * size * aspect = 7.1964.
            Assert.Equal(7.1964f / camera.aspect / 2, camera.orthographicSize, 4);
            var board = Manager.transform;
            // Children are laid out 13 to a row: child 2 * 13 + 12 is cell (12, 2) and sits 12
            // right and 2 up from the board's origin.
            Assert.Equal(board.position + new Vector3(12, 2), board.GetChild(2 * 13 + 12).position);
        }

        [Fact]
        public void RoundStartFillsFiveRowsAndCountsTheRoundsPlayed()
        {
            // Set before the start: the ball count carries into the round, while the round's coin
            // count of 9 must be reset to 0 by the start.
            Wealth.CurrentBallCount.Value = 3;
            Wealth.CurrentLevelCoin.Value = 9;
            StartRound();
            // Row y holds blocks of level 1 + (y - 9) + 0..2.
            Assert.Equal(new[] { 9, 10, 11, 12, 13 }, Host.Board().Select(e => MapElementManager.GetX_Y(e.Index).y).Distinct().OrderBy(y => y));
            // Type < BombBlock keeps the block types ordered before BombBlock in the enum; for y =
            // 9 the allowed range is 1 to 3, and for y = 13 it is 5 to 7.
            foreach (var block in Host.Board().OfType<Block>().Where(b => b.Type < ElementType.BombBlock))
            {
                var y = MapElementManager.GetX_Y(block.Index).y;
                Assert.InRange(block.Num, y - 8, y - 6);
            }
            // Each generated row has one ball pickup, and half of them a coin pickup.
            var rows = Host.Board().GroupBy(e => MapElementManager.GetX_Y(e.Index).y).ToList();
            Assert.All(rows, row => Assert.Single(row, e => e.Type == ElementType.AddBallElement));
            Assert.All(rows, row => Assert.InRange(row.Count(e => e.Type == ElementType.AddCoinElement), 0, 1));
            // At least one coin pickup appears on the board with the fixed seed the constructor
            // builds with.
            Assert.Contains(Host.Board(), e => e.Type == ElementType.AddCoinElement);
            Assert.Equal(3, Controller.CanShotBallCount.Value);
            Assert.Equal("3", Text(UiBoxType.GameUi, "BallCount/Text"));
            Assert.Equal(0, Wealth.CurrentLevelCoin.Value);

            // Four more rounds through the pause menu's Retry unlock the ball for five rounds.
            for (var i = 0; i < 4; i++)
            {
                // Checked before each retry, so the ball stays locked through the first four
                // rounds and unlocks exactly with the fifth start.
                Assert.Equal(0, Wealth.BallStateDictionary["circle16_2"]);
                Host.Click("Pause");
                Host.Click("Retry");
                // The retry goes through the ask box, and Sure confirms it and starts the next
                // round.
                Assert.Equal("确定要离开游戏吗？", Text(UiBoxType.AskUi, "Tip"));
                Host.Click("Sure");
            }
            Assert.Equal(1, Wealth.BallStateDictionary["circle16_2"]);
            Assert.False(Shown(UiBoxType.GameMenuUi));
            Assert.True(Shown(UiBoxType.GameUi));
        }

        [Fact]
        public void AimDotsFollowTheAimThenTheReflectionPastTheFirstHit()
        {
            StartEmpty();
            Put(5, 5, ElementType.SquareBlock, 9);
            // A drag to (-3, 0) from (0, -6) aims along (-3, 6), which normalized is about
            // (-0.447, 0.894).
            Host.Drag(-3, 0);
            var dir = new Vector2(-3, 6).normalized;
            // The ray meets the block's bottom side, y = -1.45, and reflects down.
            var distance = 4.55f / dir.y;
            // 4.55 is the rise from -6 to -1.45, so the distance is about 4.55 / 0.894 = 5.09, and
            // the hit lies near (-2.28, -1.45).
            var hit = dir * distance + new Vector2(0, -6);
            var dots = Controller.aimTip;
            // Dot 0 sits 0.3 along the aim, so dot i sits 0.3 * (i + 1) along it while the path is
            // straight.
            Assert.Equal(0, ((Vector2)dots.GetChild(0).position - (dir * 0.3f + new Vector2(0, -6))).magnitude, 3);
            // The first dot past the hit lies 0.3 along the reflection.
            var first = (int)(distance / 0.3f);
            // first = (int)(5.09 / 0.3) = 16: dots 0 to 15 reach 4.8 along the aim, and dot 16
            // starts again 0.3 from the hit, along the aim with its y flipped by the bottom side.
            var expected = hit + new Vector2(dir.x, -dir.y) * 0.3f;
            Assert.Equal(0, ((Vector2)dots.GetChild(first).position - expected).magnitude, 3);

            Host.Release();
            // Releasing puts every dot back at its parent's origin.
            Assert.All(dots.Cast<Transform>(), dot => Assert.Equal(Vector3.zero, dot.localPosition));
        }

        [Fact]
        public void BallsBreakBlocksForRisingScoresAndWearTheNextByTheBallPower()
        {
            Wealth.CurrentBallCount.Value = 4;
            Wealth.CurrentBallPowerLevel.Value = 5;
            StartEmpty();
            // Four blocks are stacked in column 7, straight above the shoot point: three blocks of
            // 1, each broken by a ball, and one block of 4, which no ball breaks.
            Put(7, 5, ElementType.SquareBlock, 1);
            Put(7, 6, ElementType.TriangleLeftUpBlock, 1);
            Put(7, 7, ElementType.SquareBlock, 1);
            var last = (Block)Put(7, 8, ElementType.SquareBlock, 4);
            Shoot(0, 0, 1);
            // Three breaks in one turn score 10 + 20 + 30; the fourth ball takes 1.5 off the last block.
            Assert.Equal(60, Manager.CurrentLevelScore.Value);
            Assert.Equal(3, Manager.CurrentLevelBreakBlock.Value);
            Assert.Equal(2.5f, last.Num);
            Assert.Equal("3", last.GetComponent<TextMesh>().text);
            // By the time the shot has run, the round's score has also been stored as the best
            // score in PlayerPrefs.
            Assert.Equal(60, PlayerPrefs.GetInt("BestScore"));
        }

        [Fact]
        public void BombsClearAroundThemAndSetOffTheBombsTheyReach()
        {
            StartEmpty();
            // The range bomb at (7, 5) lies straight above the shoot point and is hit first. (6,
            // 6), (8, 5) and (8, 4) are its diagonal and side neighbours, (8, 10) lies only in the
            // column bomb's column, and (3, 4) lies outside both blasts.
            Put(7, 5, ElementType.BombBlock);
            Put(6, 6, ElementType.SquareBlock, 9);
            Put(8, 5, ElementType.ColumnBombBlock);
            Put(8, 4, ElementType.SquareBlock, 9);
            Put(8, 10, ElementType.SquareBlock, 9);
            Put(3, 4, ElementType.SquareBlock, 9);
            Shoot(0, 0, 0.5f);
            // The range bomb takes its three neighbours; the column bomb among them clears column 8,
            // so (8, 4), in both blasts, counts once.
            Assert.Equal(new[] { MapElementManager.GetIndex(3, 4) }, Host.Board().Select(e => e.Index));
            // Five elements go, the two bombs included: (7, 5), (6, 6), (8, 5), (8, 4) and (8,
            // 10), each break scoring 10 more than the one before.
            Assert.Equal(10 + 20 + 30 + 40 + 50, Manager.CurrentLevelScore.Value);
            Assert.Equal(5, Manager.CurrentLevelBreakBlock.Value);
        }

        [Fact]
        public void CollisionPiecesTakeOneFromTheirRowColumnAndNeighbours()
        {
            StartEmpty();
            // All three pieces lie in column 7, so the straight shot passes (7, 5), (7, 7) and (7,
            // 9) in turn.
            Put(7, 5, ElementType.CollisionRaw);
            var row = (Block)Put(3, 5, ElementType.SquareBlock, 3);
            Put(10, 5, ElementType.SquareBlock, 1);
            Put(7, 7, ElementType.CollisionColumn);
            var column = (Block)Put(7, 13, ElementType.SquareBlock, 3);
            Put(7, 9, ElementType.CollisionRange);
            var neighbour = (Block)Put(8, 9, ElementType.SquareBlock, 5);
            // (6, 10) is a diagonal neighbour of (7, 9), so the range piece also reaches
            // diagonals.
            Put(6, 10, ElementType.SquareBlock, 1);
            // Half a second: the ball has passed the three pieces once and not yet reached row 13.
            Shoot(0, 0, 0.5f);
            // Each count of 3 or 5 drops by exactly one, and the blocks of 1 reach 0 and are
            // removed.
            Assert.Equal(2, row.Num);
            Assert.Equal(2, column.Num);
            Assert.Equal(4, neighbour.Num);
            Assert.Null(BlockAt(10, 5));
            Assert.Null(BlockAt(6, 10));
            // The row's break scores; the range piece's break does not.
            Assert.Equal(10, Manager.CurrentLevelScore.Value);
            // Only the row piece's break is counted in the break total as well.
            Assert.Equal(1, Manager.CurrentLevelBreakBlock.Value);
        }

        [Fact]
        public void TurnEndMovesTheShootPointAndTheBoardThenWarnsAndEnds()
        {
            StartEmpty();
            var block = Put(7, 5, ElementType.SquareBlock, 9);
            // The board moves down a row at each turn end. This block reaches row 2 at the first
            // turn end, which shows the warning, and goes lower at the second, which ends the
            // game.
            Put(1, 3, ElementType.SquareBlock, 9);
            Manager.CurrentStep.Value = 9;
            Shoot(-3, 0, 3);
            // Off the left wall and the top, the ball lands near x = 0.81; the shoot line stays.
            Assert.InRange(Controller.ShootPoint.x, 0.7f, 0.95f);
            Assert.Equal(Host.ShootY, Controller.ShootPoint.y);
            // The block at (7, 5) moved down one row to (7, 4), and its transform moved to that
            // cell's grid child.
            Assert.Equal(MapElementManager.GetIndex(7, 4), block.Index);
            Assert.Equal(Manager.transform.GetChild(block.Index).position, block.transform.position);
            Assert.Equal(10, Manager.CurrentStep.Value);
            Assert.Equal(2, Wealth.CurrentLevel.Value);
            Assert.Equal("关卡:2", Text(UiBoxType.GameUi, "Level"));
            // The new top row's blocks have level + steps before this one: 1 + 9.
            var top = Host.Board().OfType<Block>().Where(b => b.Index >= 12 * 13 && b.Type < ElementType.BombBlock).ToList();
            Assert.NotEmpty(top);
            Assert.All(top, b => Assert.Equal(10, b.Num));
            Assert.True(Manager.warningTip.activeSelf);
            Assert.False(Shown(UiBoxType.GameEndUi));

            Shoot(0, 0, 8);
            Assert.True(Shown(UiBoxType.GameEndUi));
            // Once the end box is up, aiming is refused.
            Assert.False(Host.Drag(0, 0));
        }

        [Fact]
        public void PickupsAddABallForLaterMovesCoinsAVelocityAndADoor()
        {
            Wealth.CurrentCoinAddLevel.Value = 5;
            StartEmpty();
            // Pieces in column 7 sit at y = -2, 0 and 2 on the straight shot. The out door at (2,
            // 3) sits at (-5, -3), with the velocity piece at (2, 6) above it at (-5, 0).
            Put(7, 4, ElementType.AddBallElement);
            Put(7, 6, ElementType.AddCoinElement);
            Put(7, 8, ElementType.TrasferDoor);
            ((TrasferDoor)Put(2, 3, ElementType.TrasferDoor)).IsOut = true;
            Put(2, 6, ElementType.RandomVelocity);
            Shoot(0, 0, 0);
            var ball = Object.FindObjectsOfType<Rigidbody2D>().Single();
            // After the door the ball is at the out door's x, so its x jumps from 0 to -5.
            Until(() => ball.transform.position.x < -4);
            Assert.Equal(-5, ball.transform.position.x, 3);
            Until(() => Math.Abs(ball.velocity.x) > 0.01f);
            // The velocity piece gives a new direction at speed 20 whose upward part is at least
            // 10.
            Assert.Equal(20, ball.velocity.magnitude, 3);
            Assert.True(ball.velocity.y >= 10);

            Engine.Run(8);
            // 3 coins at a rate of 1.5 round to 4, the even number.
            Assert.Equal(4, Wealth.Coin.Value);
            Assert.Equal(4, Wealth.CurrentLevelCoin.Value);
            // One ball shot plus one from the pickup: the pickup's ball counts only from the next
            // move.
            Assert.Equal(2, Controller.CanShotBallCount.Value);
        }

        [Fact]
        public void UndoRestartsARoundWithoutSnapshotAndOtherwiseRestoresTheBoard()
        {
            StartEmpty();
            // Undo before any turn has ended starts the round again, and the emptied board is
            // refilled with rows 9 to 13.
            Host.Click("Undo");
            Assert.Equal(new[] { 9, 10, 11, 12, 13 }, Host.Board().Select(e => MapElementManager.GetX_Y(e.Index).y).Distinct().OrderBy(y => y));

            // Eight seconds lets this turn end, after which Undo has a board to go back to.
            Shoot(-3, 0, 8);
            // Non-block elements print as their index and a colon only, since their Num is null.
            string Numbers() => string.Join(",", Host.Board().OrderBy(e => e.Index).Select(e => e.Index + ":" + (e as Block)?.Num));
            var before = Numbers();
            var count = Controller.CanShotBallCount.Value;
            Host.Click("Thunder");
            Assert.NotEqual(before, Numbers());
            Host.Click("Undo");
            Engine.Run(0.3f);
            Assert.Equal(before, Numbers());
            Assert.Equal(count, Controller.CanShotBallCount.Value);
        }

        [Fact]
        public void TakeBackRecallsEveryBallAndUndoKeepsThem()
        {
            Wealth.CurrentBallCount.Value = 5;
            StartEmpty();
            // Runs 0.12 s after the release so that balls are in flight before the recall.
            Shoot(0, 0, 0.12f);
            Assert.True(Host.Click("TakeBack"));
            // Shooting is allowed again at once, before the balls are gone.
            Assert.True(Controller.IsCanShoot.Value);
            Engine.Run(0.3f);
            Assert.Empty(Object.FindObjectsOfType<ShotBall>());
            Assert.Equal(5, Controller.CanShotBallCount.Value);
            Host.Click("Undo");
            Engine.Run(0.3f);
            Assert.Equal(5, Controller.CanShotBallCount.Value);
        }

        [Fact]
        public void ThunderTakesFortyPercentAndAtLeastOneWithoutScore()
        {
            StartEmpty();
            var seven = (Block)Put(2, 9, ElementType.SquareBlock, 7);
            var two = (Block)Put(3, 9, ElementType.SquareBlock, 2);
            Put(4, 9, ElementType.SquareBlock, 1);
            Host.Click("Thunder");
            // 40% of 7 is 2.8, and the expected 5 means 2 of it is taken.
            Assert.Equal(5, seven.Num);
            // 40% of 2 is 0.8, raised to the minimum of 1, so the 2 becomes 1; the block of 1 at
            // (4, 9) goes.
            Assert.Equal(1, two.Num);
            Assert.Null(BlockAt(4, 9));
            // Breaks and wear by Thunder add no score.
            Assert.Equal(0, Manager.CurrentLevelScore.Value);
        }

        [Fact]
        public void AddBallGivesFifteenBallsForThisMoveOnly()
        {
            StartEmpty();
            Assert.True(Host.Click("AddBall"));
            // The start's one ball plus fifteen.
            Assert.Equal(16, Controller.CanShotBallCount.Value);
            // A second click in the same move is refused.
            Assert.False(Host.Click("AddBall"));
            Shoot(0, 0, 4);
            // After the move the added balls are gone, and another click is allowed for the new
            // move.
            Assert.Equal(1, Controller.CanShotBallCount.Value);
            Assert.True(Host.Click("AddBall"));
            // Balls added and not shot end with their round.
            Host.Click("Pause");
            Host.Click("Retry");
            Host.Click("Sure");
            Shoot(0, 0, 8);
            // The fifteen balls added before the retry do not reach the next round, which ends its
            // turn with one ball.
            Assert.Equal(1, Controller.CanShotBallCount.Value);
        }

        [Fact]
        public void GameEndDoublesTheRoundsCoinsOnceThenGoesToMainOrRetries()
        {
            StartEmpty();
            Put(7, 5, ElementType.AddCoinElement);
            // The block at (1, 2) ends the game at this turn end, so one straight shot through the
            // coin pickup ends it with 3 coins for the round.
            Put(1, 2, ElementType.SquareBlock, 9);
            Shoot(0, 0, 3);
            Assert.True(Shown(UiBoxType.GameEndUi));
            Assert.Equal("本局金币:3", Text(UiBoxType.GameEndUi, "Coin"));
            Assert.True(Host.Click("Video"));
            // The second video click is refused, so the doubling happens once: 3 round coins
            // become 6, and the total also becomes 6.
            Assert.False(Host.Click("Video"));
            Assert.Equal(6, Wealth.CurrentLevelCoin.Value);
            Assert.Equal(6, Wealth.Coin.Value);

            Assert.True(Host.Click("Retry"));
            Assert.False(Shown(UiBoxType.GameEndUi));
            Assert.False(Manager.warningTip.activeSelf);
            Assert.Equal(0, Wealth.CurrentLevelCoin.Value);
            // A retry refills the board up to row 13.
            Assert.Equal(13, Host.Board().Max(e => MapElementManager.GetX_Y(e.Index).y));

            // The end box is shown directly to reach its Main button.
            Find<UiManager>().ShowBox(UiBoxType.GameEndUi);
            Assert.True(Host.Click("Main"));
            Assert.True(Shown(UiBoxType.MainUi));
            Assert.False(Shown(UiBoxType.GameUi));
            Assert.Empty(Host.Board());
        }

        [Fact]
        public void PauseAndGuideStopTimeAndTheAskBoxLeadsToTheMainMenu()
        {
            StartEmpty();
            Shoot(0, 0, 0.1f);
            var ball = Object.FindObjectsOfType<ShotBall>().Single().transform;
            Host.Click("Pause");
            // Position taken right after pausing; 0.5 s more of engine time must not move the
            // ball.
            var at = ball.position;
            Engine.Run(0.5f);
            Assert.Equal(0, Time.timeScale);
            Assert.Equal(at, ball.position);
            Host.Click("Continue");
            Engine.Run(0.1f);
            Assert.NotEqual(at, ball.position);

            Host.Click("Pause");
            Host.Click("Main");
            Assert.True(Shown(UiBoxType.AskUi));
            Host.Click("Sure");
            // Leaving through the ask box sets time back to normal and removes every ball in
            // flight.
            Assert.Equal(1, Time.timeScale);
            Assert.True(Shown(UiBoxType.MainUi));
            Assert.False(Shown(UiBoxType.GameUi));
            Assert.False(Shown(UiBoxType.AskUi));
            Assert.Empty(Object.FindObjectsOfType<ShotBall>());

            Host.Click("Guide");
            // The guide stops time like the pause menu, and Close restores it.
            Assert.Equal(0, Time.timeScale);
            Host.Click("Close");
            Assert.Equal(1, Time.timeScale);
            Assert.False(Shown(UiBoxType.GuideUi));
        }

        [Fact]
        public void AskBoxQueuesASecondRequestAndCancelRunsItsAction()
        {
            var ask = (AskUiBox)Find<UiManager>().ShowBox(UiBoxType.AskUi);
            var answers = new List<string>();
            ask.SetSureTip("first", () => answers.Add("sure 1"), () => answers.Add("cancel 1"));
            // Asked while the first question is still shown, so this question waits.
            ask.SetSureTip("second", () => answers.Add("sure 2"), () => answers.Add("cancel 2"));
            Assert.Equal("first", Text(UiBoxType.AskUi, "Tip"));
            Host.Click("Cancel");
            // Cancel runs the first question's cancel action, and the box stays up with the second
            // question.
            Assert.True(Shown(UiBoxType.AskUi));
            Assert.Equal("second", Text(UiBoxType.AskUi, "Tip"));
            Host.Click("Sure");
            Assert.False(Shown(UiBoxType.AskUi));
            // Each answer runs only its own question's action, in the order asked.
            Assert.Equal(new[] { "cancel 1", "sure 2" }, answers);
        }

        [Fact]
        public void UpgradesFollowTheCostCurveAndNeedEnoughCoins()
        {
            Wealth.CurrentBallPowerLevel.Value = 10;
            Host.Click("Upgrade");
            // Costs for the power upgrade at level 10 and for the other upgrades at the levels a
            // fresh save has.
            Assert.Equal("63", Text(UiBoxType.BallChangeUi, "Up2Cost"));
            Assert.Equal("3", Text(UiBoxType.BallChangeUi, "Up4Cost"));
            Assert.Equal("4", Text(UiBoxType.BallChangeUi, "Up1Cost"));

            Wealth.Coin.Value = 62;
            // 62 coins is one short of 63: the tip box shows and the level stays.
            Host.Click("Up2");
            Assert.True(Shown(UiBoxType.TipUi));
            Assert.Equal("金币不足,不能升级！", Text(UiBoxType.TipUi, "Tip"));
            Assert.Equal(10, Wealth.CurrentBallPowerLevel.Value);
            Host.Click("Close");
            Assert.False(Shown(UiBoxType.TipUi));

            Wealth.Coin.Value = 63;
            // Exactly 63 coins is enough, and the whole amount is spent.
            Host.Click("Up2");
            Assert.Equal(11, Wealth.CurrentBallPowerLevel.Value);
            Assert.Equal(0, Wealth.Coin.Value);
        }

        [Fact]
        public void AChallengePromptsOnceItsTargetIsPassedAndShowsItsLogo()
        {
            Host.Click("Challenge");
            // Starts challenge 1, whose prompt below names a 300-point target.
            Assert.True(Host.Click("1_300_0"));
            Engine.Run(0.5f);
            Assert.True(Shown(UiBoxType.GameUi));
            // Reaching the target exactly is not enough; the prompt comes only once the score is
            // above it.
            Manager.CurrentLevelScore.Value = 300;
            Assert.False(Shown(UiBoxType.AskUi));
            Manager.CurrentLevelScore.Value = 310;
            Assert.Equal("您成功通过了300分的挑战", Text(UiBoxType.AskUi, "Tip"));
            Assert.True(Wealth.ChallengeStateDictionary[1]);
            Host.Click("Sure");
            // After the prompt has been answered, a higher score brings no second prompt.
            Manager.CurrentLevelScore.Value = 400;
            Assert.False(Shown(UiBoxType.AskUi));
            Assert.True(Shown(UiBoxType.MainUi));
            Assert.True(Shown(UiBoxType.ChallengeSelectUi));
            var items = Box(UiBoxType.ChallengeSelectUi).transform.Find("Items");
            // Only the first challenge's item shows the completed logo.
            Assert.True(items.GetChild(0).Find("Image/CompleteLogo").gameObject.activeSelf);
            Assert.False(items.GetChild(1).Find("Image/CompleteLogo").gameObject.activeSelf);
        }

        [Fact]
        public void BallsUnlockByAddedOrBestProgress()
        {
            Wealth.SetBallUnlockProgress("circle12_1", 600, false);
            // Without adding, only the best single value counts: 600, 500 and 999 leave the ball
            // locked although they sum past 1000, and 1000 unlocks it.
            Wealth.SetBallUnlockProgress("circle12_1", 500, false);
            Wealth.SetBallUnlockProgress("circle12_1", 999, false);
            Assert.Equal(0, Wealth.BallStateDictionary["circle12_1"]);
            Wealth.SetBallUnlockProgress("circle12_1", 1000, false);
            Assert.Equal(1, Wealth.BallStateDictionary["circle12_1"]);

            // With adding, values add up: 60 and then 40 make 100, which unlocks this ball.
            Wealth.SetBallUnlockProgress("circle12_4", 60, true);
            Assert.Equal(0, Wealth.BallStateDictionary["circle12_4"]);
            Wealth.SetBallUnlockProgress("circle12_4", 40, true);
            Assert.Equal(1, Wealth.BallStateDictionary["circle12_4"]);
            Assert.Equal(2, Wealth.BallStateDictionary["circle12"]);
        }

        [Fact]
        public void ANewRunKeepsSavedValuesAndPaysTheOfflineAwardOnce()
        {
            Wealth.Coin.Value = 50;
            Wealth.OfflineAwardLevel.Value = 5;
            Wealth.SetBallUnlockProgress("circle16_2", 5, true);
            Wealth.ChallengeStateDictionary[3] = true;
            // These values must survive Host.Quit and a new build from the same file.
            Manager.CurrentLevelScore.Value = 120;
            Host.Quit();
            // An hour away, at half a coin a minute.
            PlayerPrefs.SetString("OfflineTime", DateTime.UtcNow.AddMinutes(-60).Ticks.ToString());
            PlayerPrefs.Save();

            PlayerPrefs.FilePath = prefs;
            Host.Build(7);
            // 50 saved coins plus 30 offline.
            Assert.Equal(80, Wealth.Coin.Value);
            Assert.Equal(1, Wealth.BallStateDictionary["circle16_2"]);
            Assert.True(Wealth.ChallengeStateDictionary[3]);
            // The last run's round score became the best score.
            Assert.Equal(120, Manager.BestScore.Value);
            Assert.Equal(0.5f, Wealth.OfflineCoinAward, 4);
            Host.Quit();

            PlayerPrefs.FilePath = prefs;
            Host.Build(7);
            // The second build pays no offline award again, so the coins stay at 80.
            Assert.Equal(80, Wealth.Coin.Value);
        }

        [Fact]
        public void SoundsLoadEachClipOnceVaryThePitchAndClickButtons()
        {
            var audio = Find<AudioManager>();
            var source = audio.GetComponent<AudioSource>();
            audio.Play(AudioPlayType.Thunder);
            // Without the second argument the pitch stays at 1.
            Assert.Equal(1, source.pitch);
            audio.Play(AudioPlayType.Thunder, true);
            // With it, the pitch is drawn between 0.7 and 1.
            Assert.InRange(source.pitch, 0.7f, 1f);
            // Both plays use the same clip object, so the clip was loaded once and reused.
            Assert.Same(source.Played[0], source.Played[1]);
            Assert.Equal("Audio/eff/Thunder", source.Played[0].name);

            audio.IsMute = true;
            // Muting reaches the AudioSource's mute flag, and clicks are still recorded as played
            // afterwards.
            Assert.True(source.mute);
            Host.Click("Guide");
            Assert.Equal("Audio/eff/ButtonClick", source.Played.Last().name);
        }

        [Fact]
        public void NumbersShortenAboveTenThousandAndJsonKeysAreFound()
        {
            // Above 10,000 the number is cut to whole thousands: 25678 gives 25K, with the 678
            // dropped.
            Assert.Equal("25K", 25678.ToNstringCutPoint());
            // 10,000 itself is not shortened, and smaller numbers get a thousands separator.
            Assert.Equal("10,000", 10000.ToNstringCutPoint());
            Assert.Equal("9,999", 9999.ToNstringCutPoint());
            var json = JsonMapper.ToObject("{\"a\": 1, \"b\": [1]}");
            Assert.True(json.IsContainsKey("a"));
            Assert.False(json.IsContainsKey("c"));
            // An array has no keys.
            Assert.False(json["b"].IsContainsKey("a"));
            // Called on a null JsonData, the extension method gives false.
            Assert.False(((JsonData)null).IsContainsKey("a"));
        }
    }
}
