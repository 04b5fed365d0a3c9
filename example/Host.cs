/*
 * Builds the game's scene entirely in code and drives it from text commands, as a player would
 * with drags and button presses. Build seeds Random and creates the managers, three SpawnPools
 * whose makers build inactive prefabs by name, the nine UI boxes under a UiManager, the aim tip,
 * the board and the walls, then calls Engine.Frame once. Command splits a line and hands it to
 * Click, Drag, Release, Engine.Run or Show. Click, Drag, Release and Show find their targets by
 * walking the active children of the UiManager's object, so box names and activeSelf flags are the
 * state they share. Show also reads the board's pieces by reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Assets.Scripts;
using Assets.Scripts.Audio;
using Assets.Scripts.Ball;
using Assets.Scripts.MapElement;
using Assets.Scripts.Tools;
using Assets.Scripts.UI;
using Assets.Scripts.UI.UiBoxes;
using CollisionCheck;
using PathologicalGames;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Example
{
    /// <summary>
    /// Does the part that Unity, the scene and the event system play: builds the scene in code,
    /// runs the frame loop, and turns commands into a player's drags and button presses.
    /// </summary>
    public static class Host
    {
        /// <summary>The height of the shoot line; the board's bottom row is one unit above it.</summary>
        public const float ShootY = -6;

        /// <summary>
        /// Six names, one per challenge button. Each is both the button's name and the argument
        /// passed to ChallengeSelectBox.OnChallengeClick. The count matches
        /// WealthManager.CHALLENGE_COUNT.
        /// </summary>
        public static readonly string[] Challenges = { "1_300_0", "2_0_30", "3_1000_0", "4_0_100", "5_3000_0", "6_0_300" };

        /// <summary>
        /// Prefab names for the Effect pool. Effect gives EmissionBlock a ParticleSystem and
        /// ThunderTip a SkeletonAnimation; every other name gets an empty object.
        /// </summary>
        private static readonly string[] Effects =
        {
            "AddBallRotate", "BombRangeExploded", "BombHorizontalExploded", "BombVerticalExploded",
            "MultiplyCollisionRaw", "MultiplyCollisionColumn", "MultiplyCollisionRange", "EmissionBlock", "ThunderTip",
        };

        /// <summary>
        /// Symbols Show prints for the nine piece types from 200 up. The numbered blocks (1 to 5)
        /// have no entry, so Show prints their TextMesh text instead.
        /// </summary>
        private static readonly Dictionary<ElementType, string> Marks = new Dictionary<ElementType, string>
        {
            { ElementType.BombBlock, "B*" }, { ElementType.ColumnBombBlock, "B|" },
            { ElementType.CollisionRaw, "X-" }, { ElementType.CollisionColumn, "X|" }, { ElementType.CollisionRange, "X*" },
            { ElementType.AddBallElement, "+" }, { ElementType.AddCoinElement, "$" },
            { ElementType.RandomVelocity, "?" }, { ElementType.TrasferDoor, "D" },
        };

        /// <summary>Builds the scene, each object after those its Awake looks up, then runs one frame.</summary>
        public static void Build(int seed)
        {
            Engine.Reset();
            // A fixed seed from Program's argument makes UnityEngine.Random give the same sequence
            // on every run, so a command script replays the same game.
            Random.InitState(seed);
            new GameObject("Camera", typeof(Camera), typeof(CameraAdjustWidth));
            new GameObject("GameManager", typeof(GameManager));
            new GameObject("AudioManager", typeof(AudioManager));
            new GameObject("AdManager", typeof(AdManager));
            // Unity runs Awake inside AddComponent on an active object. BallStateDictionary is
            // therefore already filled here, with circle12 plus the eight BallUnlockTarget keys,
            // when the Ball pool below reads its keys.
            var wealth = new GameObject("WealthManager").AddComponent<WealthManager>();

            // One maker per ball name, so nine Ball prefabs, each built by Ball.
            Pool("Ball", wealth.BallStateDictionary.Keys, Ball);
            Pool("Effect", Effects, Effect);
            // Enum.GetNames gives the 14 ElementType names; with "ScoreTip" the MapElement pool
            // gets 15 makers, each built by Element.
            Pool("MapElement", Enum.GetNames(typeof(ElementType)).Append("ScoreTip"), Element);

            BuildUi();

            var aim = new GameObject("AimTip", typeof(SpriteRenderer));
            // The 40 dots are plain children. Show counts a dot as part of the aim only once its
            // local position is no longer (0, 0).
            for (var i = 0; i < 40; i++) Child(aim.transform, "Dot" + i);
            aim.transform.position = new Vector3(0, ShootY);
            aim.SetActive(false);
            new GameObject("GameController").AddComponent<GameController>().aimTip = aim.transform;

            var board = new GameObject("Board");
            // With ShootY = -6 the board's origin is (-6, -5). One Anchor child is made per cell,
            // MAX_X * MAX_Y in all, before GridPositon2D is added.
            board.transform.position = new Vector3(-6, ShootY + 1);
            for (var i = 0; i < MapElementManager.MAX_X * MapElementManager.MAX_Y; i++) Child(board.transform, "Anchor" + i);
            var grid = board.AddComponent<GridPositon2D>();
            grid.SpacingX = grid.SpacingY = 0.5f;
            grid.Raw = MapElementManager.MAX_X;
            grid.ReSort = true;
            var warning = new GameObject("WarningTip");
            warning.SetActive(false);
            // Show reads warningTip.activeSelf to print its warning line, so this object must stay
            // assigned.
            board.AddComponent<MapElementManager>().warningTip = warning;

            Wall("LeftWall", new Vector3(-7, 1), new Vector2(1, 20));
            Wall("RightWall", new Vector3(7, 1), new Vector2(1, 20));
            Wall("TopWall", new Vector3(0, 8), new Vector2(15, 1));
            // The side walls stand at x = ±7 and the top at y = 8. The bottom wall sits at y = -7,
            // one unit below the shoot line, and is made a trigger tagged "triggerWall" rather
            // than a solid wall.
            var bottom = Wall("BottomWall", new Vector3(0, ShootY - 1), new Vector2(15, 1));
            bottom.isTrigger = true;
            bottom.tag = "triggerWall";

            // In Unity, Start runs before an object's first Update. UiManager.Start, which calls
            // OnInit on every box and shows MainUi, therefore needs this first frame before any
            // command.
            Engine.Frame();
        }

        private static void BuildUi()
        {
            var ui = new GameObject("UiManager");

            var main = Box<UiBoxBase>(ui, UiBoxType.MainUi);
            // Start swaps the main box for the game box; the others push their box on top of the
            // main one.
            Btn(main, "Start", () =>
            {
                main.HideBox();
                main.PushBox(UiBoxType.GameUi);
            });
            Btn(main, "Upgrade", () => main.PushBox(UiBoxType.BallChangeUi));
            Btn(main, "Challenge", () => main.PushBox(UiBoxType.ChallengeSelectUi));
            Btn(main, "Guide", () => main.PushBox(UiBoxType.GuideUi));

            var game = Box<GameUiBox>(ui, UiBoxType.GameUi);
            game.beginPlayTip = Child(game, "BeginPlayTip").AddComponent<SkeletonGraphic>();
            // The cast needs the RectTransform asked for here. The "Text" child gets a Text, but
            // nothing keeps a reference to it.
            game.ballCountShow = (RectTransform)Child(game, "BallCount", typeof(RectTransform)).transform;
            Txt(game.ballCountShow, "Text");
            game.coinText = Txt(game, "Coin");
            game.scoreText = Txt(game, "Score");
            game.currenLevelText = Txt(game, "Level");
            game.currentBreakBlockText = Txt(game, "Break");
            // Each of CurrentLv and NextLv gets a child named "Text" with a Text component. Only
            // LevelProgress itself is stored on the box.
            game.levelProgressTrs = Child(game, "LevelProgress", typeof(Slider)).transform;
            Txt(Child(game.levelProgressTrs, "CurrentLv").transform, "Text");
            Txt(Child(game.levelProgressTrs, "NextLv").transform, "Text");
            Btn(game, "Pause", () => game.PushBox(UiBoxType.GameMenuUi));
            Btn(game, "Thunder", game.OnThunderClick);
            game.addTempBallButton = Btn(game, "AddBall", game.OnAddBallClick);
            // Two groups of buttons, stored as objects; Show and Click see each button only while
            // its group is active.
            game.canshotButtons = Child(game, "CanShot");
            Btn(game.canshotButtons.transform, "Undo", game.OnReturnLastStepClick);
            game.cannotshotButtons = Child(game, "CannotShot");
            Btn(game.cannotshotButtons.transform, "TakeBack", game.OnTakeBackAllBall);

            var end = Box<GameEndBox>(ui, UiBoxType.GameEndUi);
            end.scoreText = Txt(end, "Score");
            end.diamondText = Txt(end, "Coin");
            Btn(end, "Retry", end.OnRetrtyButtonClick);
            Btn(end, "Main", end.OnReturnMainMenuClick);
            end.videoButton = Btn(end, "Video", end.OnDoubleDiamondVideoClick);

            var menu = Box<GameMenuUiBox>(ui, UiBoxType.GameMenuUi);
            menu.contentRect = (RectTransform)Child(menu, "Content", typeof(RectTransform)).transform;
            Btn(menu, "Main", menu.OnReturnMainMenuClick);
            Btn(menu, "Retry", menu.OnRetryButtonClick);
            Btn(menu, "Continue", menu.HideBox);

            var guide = Box<GuideUiBox>(ui, UiBoxType.GuideUi);
            guide.contentRect = (RectTransform)Child(guide, "Content", typeof(RectTransform)).transform;
            Btn(guide, "Close", guide.HideBox);

            var ask = Box<AskUiBox>(ui, UiBoxType.AskUi);
            ask.tipText = Txt(ask, "Tip");
            Btn(ask, "Sure", ask.OnSureButtonClick);
            Btn(ask, "Cancel", ask.OnCancelButtonClick);

            var tip = Box<TipUiBox>(ui, UiBoxType.TipUi);
            tip.tipText = Txt(tip, "Tip");
            Btn(tip, "Close", tip.HideBox);

            var change = Box<BallChangeUiBox>(ui, UiBoxType.BallChangeUi);
            change.coinText = Txt(change, "Coin");
            change.ballCountText = Txt(change, "BallCount");
            change.ballPowerText = Txt(change, "BallPower");
            change.coinAddText = Txt(change, "CoinAdd");
            change.offlineAwardText = Txt(change, "OfflineAward");
            change.ballCountUpSpend = Txt(change, "Up1Cost");
            change.ballPowerUpSpend = Txt(change, "Up2Cost");
            change.coinAddUpSpend = Txt(change, "Up3Cost");
            change.offlneAwardUpSpend = Txt(change, "Up4Cost");
            for (var i = 1; i <= 4; i++)
            {
                // The for loop has one variable i shared by every iteration. Without this copy
                // each lambda would see i after the loop ends, so all four buttons would call
                // OnLevelUpClick(5).
                var index = i;
                Btn(change, "Up" + i, () => change.OnLevelUpClick(index));
            }
            Btn(change, "Close", change.HideBox);

            var challenge = Box<ChallengeSelectBox>(ui, UiBoxType.ChallengeSelectUi);
            challenge.itemRoot = Child(challenge, "Items").transform;
            foreach (var target in Challenges)
            {
                // A foreach variable is a fresh copy each iteration, so target needs no copy here.
                // Each item gets Image/CompleteLogo, which Show reports as "(done)" while it is
                // active.
                var item = Btn(challenge.itemRoot, target, () => challenge.OnChallengeClick(target));
                Child(Child(item, "Image").transform, "CompleteLogo");
            }
            Btn(challenge, "Close", challenge.HideBox);

            // UiManager.Awake registers only the boxes that are already its children. It must be
            // added after all nine boxes exist, and each box's boxType must already be set.
            ui.AddComponent<UiManager>();
        }

        /// <summary>
        /// The new object is parented to the given component's transform, so a Text, Button or box
        /// component can serve as parent.
        /// </summary>
        private static GameObject Child(Component parent, string name, params Type[] components)
        {
            var child = new GameObject(name, components);
            child.transform.parent = parent.transform;
            return child;
        }

        private static Text Txt(Component parent, string name) => Child(parent, name, typeof(Text)).GetComponent<Text>();

        private static Button Btn(Component parent, string name, Action onClick)
        {
            // Only ButtonClickAudio is added, so this relies on a Button being on the object once
            // that component is on it. If none is there, button is null and AddListener throws.
            var button = Child(parent, name, typeof(ButtonClickAudio)).GetComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>Boxes are made inactive under the UiManager's object, before the UiManager itself.</summary>
        private static T Box<T>(GameObject ui, UiBoxType type) where T : UiBoxBase
        {
            // The object is named after its UiBoxType. Command and Controller compare box names
            // with these enum names, e.g. "GameUi".
            var box = new GameObject(type.ToString());
            box.transform.parent = ui.transform;
            // The object is deactivated before the component is added, so Unity holds back the
            // box's Awake until it is first shown. That leaves time to set boxType and the fields
            // Host assigns afterwards.
            box.SetActive(false);
            var component = box.AddComponent<T>();
            component.boxType = type;
            return component;
        }

        private static BoxCollider2D Wall(string name, Vector3 position, Vector2 size)
        {
            var wall = new GameObject(name).AddComponent<BoxCollider2D>();
            wall.transform.position = position;
            wall.size = size;
            return wall;
        }

        private static void Pool(string name, IEnumerable<string> prefabs, Func<string, GameObject> make)
        {
            var pool = new GameObject(name).AddComponent<SpawnPool>();
            // Each foreach iteration captures its own prefab, so each maker builds the prefab it
            // is keyed by. A new object is built on every call.
            foreach (var prefab in prefabs) pool.Makers[prefab] = () => make(prefab);
        }

        /// <summary>Prefabs are made inactive; the pool activates them.</summary>
        private static GameObject Inactive(string name, params Type[] components)
        {
            var prefab = new GameObject(name);
            // Deactivating before adding components keeps their Awake from running until the pool
            // activates an instance.
            prefab.SetActive(false);
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }

        private static GameObject Ball(string name)
        {
            var ball = Inactive(name, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(ShotBall));
            ball.GetComponent<CircleCollider2D>().radius = 0.12f;
            return ball;
        }

        private static GameObject Effect(string name) => name == "EmissionBlock" ? Inactive(name, typeof(ParticleSystem))
            : name == "ThunderTip" ? Inactive(name, typeof(SkeletonAnimation)) : Inactive(name);

        private static GameObject Element(string name)
        {
            if (name == "ScoreTip") return Inactive(name, typeof(TextMesh), typeof(BlockScoreTip));
            var type = Enum.Parse<ElementType>(name);
            var element = Inactive(name);
            // Types below CollisionRaw are the numbered blocks (1 to 5) plus BombBlock (200) and
            // ColumnBombBlock (201). They get a solid 0.9 square collider, an outline child and a
            // TextMesh; the rest get a 0.3 trigger circle.
            if (type < ElementType.CollisionRaw)
            {
                Child(element.transform, "Outline", typeof(SpriteOutline));
                element.AddComponent<BoxCollider2D>().size = new Vector2(0.9f, 0.9f);
                element.AddComponent<TextMesh>();
                var block = type < ElementType.BombBlock ? element.AddComponent<Block>() : element.AddComponent<BombBlock>();
                block.BlockSpriteList = new List<Sprite>();
                // BombBlock explodes as Range and ColumnBombBlock as Column. The other BombType
                // values are never assigned here.
                if (block is BombBlock bomb) bomb.BombType = type == ElementType.BombBlock ? BombType.Range : BombType.Column;
                return element;
            }
            var trigger = element.AddComponent<CircleCollider2D>();
            trigger.radius = 0.3f;
            trigger.isTrigger = true;
            // Types 205 to 208 get the component whose class has exactly the enum name in
            // Assets.Scripts.MapElement, e.g. TrasferDoor. Renaming either side makes GetType
            // return null.
            if (type > ElementType.CollisionRange)
            {
                element.AddComponent(typeof(ElementBase).Assembly.GetType("Assets.Scripts.MapElement." + name));
                return element;
            }
            // This branch handles only 202 to 204: CollisionRaw maps to Raw, CollisionColumn to
            // Column, and CollisionRange to Range.
            element.AddComponent<CollisionMultiplyElement>().CollisionType = type == ElementType.CollisionRaw
                ? CollisionMultiplyType.Raw
                : type == ElementType.CollisionColumn ? CollisionMultiplyType.Column : CollisionMultiplyType.Range;
            return element;
        }

        /// <summary>Runs one command; returns what it prints, or null.</summary>
        public static string Command(string line)
        {
            // Removing empty entries makes a blank or all-space line give an empty array;
            // FirstOrDefault then returns null and the line prints nothing.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Parsing with the invariant culture means "1.5" parses whatever the machine's locale.
            // A word that is not a number throws FormatException out of Command.
            float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
            switch (words.FirstOrDefault())
            {
                case null:
                    return null;
                // A `when` guard that fails, e.g. "click" with no name, falls to the default case
                // and prints the usage. "quit" also lands there, since Program stops before
                // passing it on.
                case "click" when words.Length == 2:
                    return Click(words[1]) ? null : "no active button " + words[1];
                case "drag" when words.Length == 3:
                    // On failure this names the last shown box. If no box is shown, Last throws
                    // InvalidOperationException.
                    return Drag(Number(1), Number(2)) ? null : Boxes().Last().name + " covers the board";
                case "release":
                    return Release() ? null : Boxes().Last().name + " covers the board";
                case "wait" when words.Length == 2:
                    Engine.Run(Number(1));
                    return null;
                case "show":
                    return Show();
                default:
                    return "commands: click NAME, drag X Y, release, wait SECONDS, show, quit";
            }
        }

        /// <summary>Presses the named button of the topmost shown box that has it active and interactable.</summary>
        public static bool Click(string name)
        {
            // Boxes are searched from the last child of the UiManager back to the first, and each
            // box's buttons depth-first with a parent before its children. If GameEndUi and
            // GameMenuUi are both shown, "Main" presses GameMenuUi's button, because that box was
            // created later.
            var button = Boxes().Reverse().SelectMany(Buttons).FirstOrDefault(b => b.name == name && b.interactable);
            button?.onClick.Invoke();
            // Unity's implicit bool conversion turns a missing button into false.
            return button;
        }

        /// <summary>The board takes a drag only while no box is shown over the game's own box.</summary>
        private static GameController Controller() =>
            Boxes().LastOrDefault()?.name == nameof(UiBoxType.GameUi) ? Object.FindObjectOfType<GameController>() : null;

        public static bool Drag(float x, float y)
        {
            // Only the raycast's worldPosition is filled in, so x and y are world coordinates, not
            // screen pixels.
            var pointer = new PointerEventData { pointerCurrentRaycast = new RaycastResult { worldPosition = new Vector3(x, y) } };
            Controller()?.OnDrag(pointer);
            // Controller is looked up again, so the result tells whether the drag reached the
            // board. If it did not, nothing was sent.
            return Controller();
        }

        public static bool Release()
        {
            Controller()?.OnEndDrag(new PointerEventData());
            return Controller();
        }

        /// <summary>The pieces on the board, as the MapElementManager holds them.</summary>
        public static List<ElementBase> Board() => (List<ElementBase>)typeof(MapElementManager)
            .GetField("allElements", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Object.FindObjectOfType<MapElementManager>());

        /// <summary>Sends OnApplicationQuit, as Unity does when the program ends, and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            // Distinct sends the message once per GameObject. SendMessage already reaches every
            // component on that object, so an object with two behaviours would otherwise get it
            // twice.
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct())
            {
                behaviour.SendMessage("OnApplicationQuit");
            }
            // Save comes after the quit messages so that the ball and challenge states
            // WealthManager writes in OnApplicationQuit are saved too.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Only the UiManager's direct children are boxes, taken in creation order. Boxes hidden
        /// with SetActive(false) are left out.
        /// </summary>
        private static IEnumerable<Transform> Boxes() =>
            Object.FindObjectOfType<UiManager>().transform.Cast<Transform>().Where(t => t.gameObject.activeSelf);

        /// <summary>
        /// Pre-order walk that skips an inactive child together with its whole subtree, so buttons
        /// inside a hidden CanShot group are neither listed nor clickable.
        /// </summary>
        private static IEnumerable<Transform> Descendants(Transform parent) => parent.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf).SelectMany(t => Descendants(t).Prepend(t));

        /// <summary>
        /// Unity's bool conversion drops the transforms that carry no Button.
        /// </summary>
        private static IEnumerable<Button> Buttons(Transform box) =>
            Descendants(box).Select(t => t.GetComponent<Button>()).Where(b => b);

        /// <summary>
        /// Joins names from just below the box down to t. The Text under GameUi's BallCount gives
        /// "BallCount/Text". t must lie somewhere below box.
        /// </summary>
        private static string Path(Transform t, Transform box) => t.parent == box ? t.name : Path(t.parent, box) + "/" + t.name;

        /// <summary>The shown boxes with their texts and buttons, the shoot point and aim, and the board.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            foreach (var box in Boxes())
            {
                text.Append("[" + box.name + "]");
                foreach (var t in Descendants(box).Where(t => t.GetComponent<Text>()))
                {
                    // Newlines inside a text become spaces, so each box's texts stay on one line.
                    text.Append($" {Path(t, box)}={t.GetComponent<Text>().text.Replace("\n", " ")}");
                }
                text.AppendLine();
                text.Append("  buttons:");
                foreach (var button in Buttons(box))
                {
                    // Only challenge items have this child; for other buttons Find returns null
                    // and the logo check is false.
                    var logo = button.transform.Find("Image/CompleteLogo");
                    text.Append(" " + button.name + (button.interactable ? "" : "(off)") + (logo && logo.gameObject.activeSelf ? "(done)" : ""));
                }
                text.AppendLine();
            }
            var aim = Object.FindObjectOfType<GameController>().aimTip;
            // Casting to Vector2 drops z, so the point prints as (x, y).
            text.Append("shoot point " + (Vector2)aim.position);
            var dots = aim.Cast<Transform>().Where(d => d.localPosition.x != 0 || d.localPosition.y != 0).ToList();
            if (dots.Count > 0) text.Append(" aim" + string.Concat(dots.Select(d => $" ({d.position.x:F1},{d.position.y:F1})")));
            text.AppendLine();
            if (Object.FindObjectOfType<MapElementManager>().warningTip.activeSelf) text.AppendLine("WARNING: a piece is in row 2");
            var cells = new Dictionary<int, ElementBase>();
            // Cells are keyed by each piece's Index. If two pieces share an index, the later one
            // in the list is the one printed.
            foreach (var element in Board()) cells[element.Index] = element;
            // Rows go from MAX_Y at the top down to 1, columns from 1 to MAX_X. Each cell is
            // right-aligned in four characters, with "." for an empty cell.
            for (var y = MapElementManager.MAX_Y; y >= 1; y--)
            {
                text.Append($"{y,2} |");
                for (var x = 1; x <= MapElementManager.MAX_X; x++)
                {
                    var mark = ".";
                    if (cells.TryGetValue(MapElementManager.GetIndex(x, y), out var e))
                    {
                        // Every type without a Marks entry is a numbered block, and Element gives
                        // each of those a TextMesh, so this lookup finds one.
                        mark = Marks.TryGetValue(e.Type, out var m) ? m : e.GetComponent<TextMesh>().text;
                    }
                    text.Append($"{mark,4}");
                }
                text.AppendLine();
            }
            // TrimEnd removes the newline after the last board row.
            return text.ToString().TrimEnd();
        }
    }
}
