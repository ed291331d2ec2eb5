// The host's part: builds the game's scene in code (the scene's objects, inspector values and
// event wiring), runs its frames and takes the player's typed commands.
using System;
using System.Linq;
using BezierCurves;
using DG.Tweening;
using ScreenMgr;
using SmartData;
using SmartData.SmartEvent;
using SmartData.SmartFloat;
using SmartData.SmartInt;
using SmartData.SmartTimer;
using SmartData.SmartTransform;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Builds the whole scene in its constructor and then drives it frame by frame. The public fields
/// expose the objects Status reads. The shared Variable objects link components that never
/// reference each other: one side gets a writer and the other a reader over the same Variable.
/// </summary>
public class Game
{
    /// <summary>
    /// One simulated frame lasts a sixtieth of a second, so Wait(1) runs 60 frames and the half
    /// second after each command runs 30.
    /// </summary>
    public const float              Frame = 1 / 60f;
    /// <summary>
    /// The player's obstacle mask is built from this as 1 &lt;&lt; 8, so the obstacle's layer and
    /// the mask always agree.
    /// </summary>
    public const int                ObstacleLayer = 8;

    public readonly GameSettings    settings;
    /// <summary>
    /// Each dispatcher is handed to the component that raises it, and the Wire calls at the end of
    /// the constructor attach its listeners.
    /// </summary>
    public readonly EventDispatcher generated = new EventDispatcher(), gameStart = new EventDispatcher(), gameRestart = new EventDispatcher(),
                                    reachedBase = new EventDispatcher(), moved = new EventDispatcher(), hitObstacle = new EventDispatcher(),
                                    gameOver = new EventDispatcher(), levelUp = new EventDispatcher(), changeColor = new EventDispatcher();
    /// <summary>
    /// Level and score change only through the IntWriters given to LevelingManager and are shown
    /// through the IntReaders given to UILevelBehaviour; both wrap these same objects.
    /// </summary>
    public readonly Variable<int>   level = new Variable<int>(), score = new Variable<int>();
    /// <summary>
    /// Starts at 1 instead of 0. ComboManager gets the only writer, while LevelingManager and the
    /// pop-up template read it.
    /// </summary>
    public readonly Variable<float> multiplier = new Variable<float> { value = 1 };
    /// <summary>
    /// Written through ComboManager's TimerWriter and read through the combo bar's TimerReader.
    /// </summary>
    public readonly Variable<Timer> comboTimer = new Variable<Timer>();
    /// <summary>
    /// nextBase is written by the player. popupParent is written by SetSmartTransform with the
    /// canvas container and read by the PointOverlayHandler on every section base.
    /// </summary>
    public readonly Variable<Transform> nextBase = new Variable<Transform>(), popupParent = new Variable<Transform>();
    /// <summary>
    /// popup and the three sections are inactive templates built by Prefab; obstacle is the
    /// swinging child inside obstacleSection.
    /// </summary>
    public readonly GameObject      popup, firstSection, movingSection, obstacleSection, obstacle;
    public readonly PlayerController player;
    public readonly ProceduralGenerator generator;
    public readonly BezierCurve3D   spline;
    public readonly Transform       cameraTransform, container;
    public readonly TextMeshProUGUI levelText, nextLevelText, sectionCountText;
    public readonly Image           progressBar, comboBar;
    public readonly SimpleScreen    splashScreen, gameOverScreen;
    /// <summary>
    /// The screen last shown, so that Hide acts only on it: typing restart while the splash screen
    /// is up does nothing.
    /// </summary>
    private BaseScreen              shownScreen;

    /// <summary>
    /// A seed puts UnityEngine.Random into a known state, so a run can be repeated; with null, that
    /// state is left as it is.
    /// </summary>
    public Game(int? seed = null)
    {
        // Clears every object, timer, tween, input and saved pref left by an earlier Game, which
        // would otherwise still be found by FindObjectsOfType and ticked each frame.
        Engine.Clear();
        if (seed.HasValue)
        {
            Random.InitState(seed.Value);
        }

        settings = ScriptableObject.CreateInstance<GameSettings>();
        settings.playerMoveSpeed = 4;
        settings.xAxisRotationMinMax = new Vector2(-10, 10);
        settings.yAxisRotationMinMax = new Vector2(-15, 15);
        settings.colorSchemes = new[] { Scheme(1, 0.5f, 0), Scheme(0, 0.8f, 1), Scheme(0.6f, 1, 0.2f) };
        settings.currentColorScheme = settings.colorSchemes[0];
        settings.colorChangeTweenDuration = 0.5f;
        settings.colorChangeEase = Ease.OutSine;
        settings.pointsToNextLevel = 6;
        settings.comboTimeWindow = 2;
        settings.comboScoreMultiplier = 2;
        settings.colorChangeLevelInterval = 2;

        // The pop-up template: UIPointsUPScript reads the multiplier, and the text child gives
        // each copy the TextMeshProUGUI whose text Status prints.
        popup = Prefab("popup", typeof(RectTransform));
        Add<UIPointsUPScript>(popup, "scoreMultiplier", new FloatReader { variable = multiplier });
        Add<TextMeshProUGUI>(Child(popup, "text"));

        // firstSection is passed to the generator on its own; only movingSection and
        // obstacleSection go into its sections array.
        firstSection = Section("firstSection");
        movingSection = Section("movingSection");
        // The root's first child is the base made by Section. The offsets are measured from the
        // base's start, and the duration is 2. So the base is 2 units right at one second and 2
        // units left at two, then returns the same way, reaching its start again at four.
        Add<DOTweenPath>(movingSection.transform.Cast<Transform>().First().gameObject, "offsets", new[] { new Vector3(2, 0, 0), new Vector3(-2, 0, 0) }).duration = 2;
        obstacleSection = Section("obstacleSection");
        // Swings from 3 units on one side of (0, 0, -3) to 3 on the other, a second each way.
        obstacle = Child(obstacleSection, "obstacle", new Vector3(-3, 0, -3));
        obstacle.layer = ObstacleLayer;
        // Status finds the obstacle by this SphereCollider, the only one in its section.
        Add<SphereCollider>(obstacle).radius = 1;
        Add<Renderer>(obstacle);
        Add<MaterialColorSchemeSetter>(obstacle).type = ColorEntity.obstacle;
        Add<DOTweenAnimation>(obstacle, "offsets", new[] { new Vector3(6, 0, 0) });

        var playerObject = new GameObject("player");
        Add<SphereCollider>(playerObject).radius = 0.5f;
        Add<Renderer>(playerObject);
        Add<MaterialColorSchemeSetter>(playerObject).type = ColorEntity.player;
        // Gives the player the settings, the four dispatchers it raises and a writer over
        // nextBase; the dash and hit particle systems sit on child objects of the player.
        player = Add<PlayerController>(playerObject, "gameSettings", settings, "obstaclesMask", (LayerMask)(1 << ObstacleLayer),
            "OnReachNewBaseDispatcher", reachedBase, "OnGameOverDispatcher", gameOver, "OnMoveDispatcher", moved,
            "OnPlayerHitObstacleDispatcher", hitObstacle, "nextBaseTrf", new TransformWriter { variable = nextBase },
            "dashParticles", Add<ParticleSystem>(Child(playerObject, "dash")), "hitParticles", Add<ParticleSystem>(Child(playerObject, "hit")));

        // The spline starts with two key points, each a child of it; the generator and the camera
        // follow both get this same curve.
        spline = Add<BezierCurve3D>(new GameObject("spline"));
        spline.KeyPoints.Add(Add<BezierPoint3D>(Child(spline.gameObject, "key0")));
        spline.KeyPoints.Add(Add<BezierPoint3D>(Child(spline.gameObject, "key1")));
        // Raising generated is the step that leads to gameStart, because it is wired below to
        // gameManager.StartGame, the component holding the gameStart dispatcher.
        generator = Add<ProceduralGenerator>(new GameObject("generator"), "sections", new[] { movingSection, obstacleSection },
            "firstSection", firstSection, "player", player, "spline", spline, "OnGenerateFirstSectionDispatcher", generated);

        // Starts 4 units up and 8 behind the origin, pitched 15 degrees down; CameraFollow moves
        // it from here, with both of its tweens easing OutSine.
        var cameraObject = new GameObject("camera");
        cameraTransform = cameraObject.transform;
        cameraTransform.position = new Vector3(0, 4, -8);
        cameraTransform.rotation = Quaternion.Euler(15, 0, 0);
        Add<Camera>(cameraObject);
        var follow = Add<CameraFollow>(cameraObject, "player", player, "spline", spline);
        follow.positionTweenEase = follow.rotationTweenEase = Ease.OutSine;

        var canvas = new GameObject("canvas", typeof(RectTransform));
        Add<Canvas>(canvas);
        // Pop-ups go under this container. SetSmartTransform writes it into popupParent, which
        // each section's PointOverlayHandler reads, and Status lists its children.
        var box = Child(canvas, "container", default, typeof(RectTransform));
        container = box.transform;
        Add<SetSmartTransform>(box, "transformWriter", new TransformWriter { variable = popupParent }, "target", container);
        levelText = Add<TextMeshProUGUI>(Child(canvas, "level"));
        nextLevelText = Add<TextMeshProUGUI>(Child(canvas, "nextLevel"));
        progressBar = Add<Image>(Child(canvas, "progress"));
        comboBar = Add<Image>(Child(canvas, "combo"));
        // Set to 0 so Status shows an empty combo bar, [0.00], until a combo starts.
        comboBar.fillAmount = 0;
        sectionCountText = Add<TextMeshProUGUI>(Child(canvas, "sectionCount"));
        var levelUI = Add<UILevelBehaviour>(canvas, "currLevelTxt", levelText, "nextLevelTxt", nextLevelText, "progressBarImg", progressBar,
            "currLevel", new IntReader { variable = level }, "currScore", new IntReader { variable = score });
        var comboUI = Add<UIComboBar>(canvas, "comboTimer", new TimerReader { variable = comboTimer }, "imgComboFill", comboBar);
        // Counts sections under generator.transform and writes the count into the text that Status
        // prints.
        Add<Debug_UISectionCount>(canvas, "sectionsParent", generator.transform, "txt", sectionCountText);

        var managers = new GameObject("managers");
        var gameManager = Add<GameManager>(managers, "gameRestartDispatcher", gameRestart, "gameStartDispatcher", gameStart);
        var leveling = Add<LevelingManager>(managers, "currLevel", new IntWriter { variable = level }, "onLevelUpDispatcher", levelUp,
            "onChangeColorDispatcher", changeColor, "score", new IntWriter { variable = score }, "scoreMultiplier", new FloatReader { variable = multiplier });
        var combo = Add<ComboManager>(managers, "scoreMultiplier", new FloatWriter { variable = multiplier }, "comboTimerVar", new TimerWriter { variable = comboTimer });
        Add<FacebookInit>(new GameObject("facebook"));
        // Shows the game-over screen when its timer completes. gameOver starts that timer through
        // RegisterTimer, with a one-second duration that ignores the time scale.
        var timerHelper = Add<TimerHelper>(managers, "onComplete", Listen(() => Show(gameOverScreen)));
        timerHelper.duration = 1;
        timerHelper.ignoreTimescale = true;
        // The start command hides the splash screen, which calls generator.StartGame. The restart
        // command hides the game-over screen, which calls gameManager.RestartGame.
        splashScreen = Add<SimpleScreen>(managers, "onShowCallback", Listen(() => Console.WriteLine("Tap to dash from base to base. Type start to begin.")),
            "onHideCallback", Listen(generator.StartGame));
        gameOverScreen = Add<SimpleScreen>(managers, "onShowCallback", Listen(() => Console.WriteLine("GAME OVER. Type restart to play again.")),
            "onHideCallback", Listen(gameManager.RestartGame));

        // Listeners run in the order given. A game begins as start hides the splash screen and
        // generator.StartGame raises generated. That calls gameManager.StartGame, and the
        // gameStart listeners are the player, the camera follow, the spline update and the level
        // display reset.
        Wire(generated, gameManager.StartGame);
        Wire(gameStart, player.OnGameStart, follow.OnGameStart, generator.UpdateSpline, levelUI.ResetState);
        Wire(moved, follow.DoMove);
        // On each base reached, the score goes up before CheckCombo runs, and the new section is
        // spawned before the spline is updated.
        Wire(reachedBase, leveling.ScoreUp, combo.CheckCombo, generator.SpawnSection, generator.UpdateSpline);
        Wire(gameOver, leveling.SaveHighLevel, follow.OnGameOver, timerHelper.RegisterTimer);
        // Restart resets the generator and picks a scheme before ChangeAllColors, so every setter
        // recolors with the scheme that call leaves. StartGame comes last, after the leveling and
        // combo state is reset.
        Wire(gameRestart, generator.ResetToInitialState, generator.ChangeColorScheme, ChangeAllColors, leveling.OnRestart, comboUI.Reset, generator.StartGame);
        Wire(changeColor, ChangeAllColors);
        Wire(levelUp, () => Console.WriteLine($"LEVEL UP: level {level.value}"));
        Wire(hitObstacle, () => Console.WriteLine("Hit an obstacle!"));

        // One frame before the splash screen wakes every active behaviour, running Awake, OnEnable
        // and Start, so all are set up before the first command; the inactive templates stay
        // asleep.
        Engine.RunFrame(Frame);
        Show(splashScreen);
    }

    // Runs one command as typed; false for an unknown command or a bad number, which changes nothing.
    public bool Command(string line)
    {
        // Empty entries are dropped, so extra spaces are allowed; "wait 1.5" becomes two words and
        // runs 90 frames.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out float seconds) && seconds >= 0)
        {
            Wait(seconds);
            return true;
        }
        // A wait with a negative or unparsable number, and any other line that is not a single
        // word, maps to the empty string and is rejected by default.
        switch (words.Length == 1 ? words[0] : "")
        {
            case "start":   Hide(splashScreen);                                                 break;
            // The key and the touch last for one frame: RunFrame clears them at its end, so only
            // the first frame that follows sees them.
            case "tap":     Input.keysDown.Add(KeyCode.Space);                                  break;
            case "touch":   Input.touches = new[] { new Touch { phase = TouchPhase.Began } };   break;
            case "restart": Hide(gameOverScreen);                                               break;
            // Sends OnApplicationPause to running behaviours; frames keep running.
            case "pause":   Engine.Pause(true);                                                 break;
            case "resume":  Engine.Pause(false);                                                break;
            default:        return false;
        }
        // Every accepted command lets half a second, 30 frames, play out before the caller prints
        // Status, even a start typed when no splash screen is shown.
        Wait(0.5f);
        return true;
    }

    public void Wait(float seconds)
    {
        // Rounds to whole frames: 0.01 s is 0.6 of a frame and runs one, while 0.005 s is 0.3 and
        // runs none.
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--)
        {
            Engine.RunFrame(Frame);
        }
    }

    public string Status()
    {
        // Object's bool conversion treats a destroyed base as missing, which prints as a dash.
        var next = player.CurrentBase ? player.CurrentBase.NextBase : null;
        // Searches the next base's section root. In obstacleSection the obstacle's SphereCollider
        // is the only one, while a moving section has none and prints a dash. An inactive root
        // also gives none.
        var nextObstacle = next ? next.transform.parent.GetComponentInChildren<SphereCollider>() : null;
        // Each child of the pop-up container contributes the text of the first TextMeshProUGUI
        // found in it, joined with spaces.
        var popups = container.Cast<Transform>().Select(p => p.GetComponentInChildren<TextMeshProUGUI>().text);
        return $"level {levelText.text} > {nextLevelText.text} [{progressBar.fillAmount:F2}] | score {score.value} x{multiplier.value} | "
            + $"combo [{comboBar.fillAmount:F2}] | sections {sectionCountText.text} | pop-ups {string.Join(" ", popups)} | "
            + $"player {player.transform.position} glow {GlowColor(player.gameObject)} | next base {(next ? next.transform.position.ToString() : "-")} "
            + $"obstacle {(nextObstacle ? nextObstacle.transform.position.ToString() : "-")} | camera {cameraTransform.position}";
    }

    public static Color GlowColor(GameObject target)
    {
        // Reads the _MKGlowColor entry of the renderer's property block, which Status prints as
        // the player's glow.
        var block = new MaterialPropertyBlock();
        target.GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetColor(Shader.PropertyToID("_MKGlowColor"));
    }

    /// <summary>
    /// Builds an inactive section template. Its root has a base child carrying the prop-colored
    /// renderer, a PlayerBase with its line renderer and success particles, and a
    /// PointOverlayHandler given the popup template and a reader over popupParent. Callers rely on
    /// the base being the root's first child.
    /// </summary>
    private GameObject Section(string name)
    {
        var root = Prefab(name);
        var baseObject = Child(root, "base");
        Add<Renderer>(baseObject);
        Add<MaterialColorSchemeSetter>(baseObject).type = ColorEntity.prop;
        var points = Add<PointOverlayHandler>(baseObject, "canvasTransform", new TransformReader { variable = popupParent }, "pointsUIPrefab", popup);
        Add<PlayerBase>(baseObject, "lineRenderer", Add<LineRenderer>(baseObject), "OnSuccessParticle", Add<ParticleSystem>(Child(baseObject, "success")),
            "pointsHandler", points);
        return root;
    }

    private void ChangeAllColors()
    {
        // FindObjectsOfType skips inactive objects, so the templates keep their colors and only
        // objects in the live scene are recolored.
        foreach (var setter in Object.FindObjectsOfType<MaterialColorSchemeSetter>())
        {
            setter.ChangeColor();
        }
    }

    private void Show(BaseScreen screen)
    {
        // Records the screen before OnShow so that Hide can later match it.
        shownScreen = screen;
        screen.OnShow();
    }

    private void Hide(BaseScreen screen)
    {
        // Clears the record before OnHide, so a screen shown by the hide callback stays recorded
        // and is not wiped afterward.
        if (shownScreen == screen)
        {
            shownScreen = null;
            screen.OnHide();
        }
    }

    /// <summary>
    /// The obstacle color is the complement of the player's, and the props rotate its channels. For
    /// example, Scheme(0, 0.8f, 1) gives player (0, 0.8, 1), obstacles (1, 0.2, 0) and props (0.8,
    /// 1, 0).
    /// </summary>
    private static PB3DColorScheme Scheme(float r, float g, float b)
    {
        var scheme = ScriptableObject.CreateInstance<PB3DColorScheme>();
        scheme.playerColor = new Color(r, g, b);
        scheme.obstaclesColor = new Color(1 - r, 1 - g, 1 - b);
        scheme.propsColor = new Color(g, b, r);
        return scheme;
    }

    /// <summary>
    /// Switched off at once, so RunFrame never wakes its behaviours and FindObjectsOfType skips
    /// them; only copies made from it take part in play.
    /// </summary>
    private static GameObject Prefab(string name, params Type[] types)
    {
        var prefab = new GameObject(name, types);
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>
    /// Sets localPosition after SetParent, so the position is taken relative to the parent; the
    /// default places the child at the parent's origin.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default, params Type[] types)
    {
        var child = new GameObject(name, types);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Fields come as name and value pairs passed to Engine.Set, which assigns them by reflection
    /// and sends OnValidate again. Each name must be a field declared on the component's type or
    /// one of its bases.
    /// </summary>
    private static T Add<T>(GameObject target, params object[] fields) where T : Component, new()
    {
        var component = target.AddComponent<T>();
        if (fields.Length > 0)
        {
            Engine.Set(component, fields);
        }
        return component;
    }

    /// <summary>
    /// Wraps one action in a fresh UnityEvent for the callback fields of TimerHelper and
    /// SimpleScreen.
    /// </summary>
    private static UnityEvent Listen(UnityAction action)
    {
        var unityEvent = new UnityEvent();
        unityEvent.AddListener(action);
        return unityEvent;
    }

    /// <summary>
    /// Adds the actions in argument order, which is the order in which the event later calls them.
    /// </summary>
    private static void Wire(UnityEvent unityEvent, params UnityAction[] actions)
    {
        foreach (var action in actions)
        {
            unityEvent.AddListener(action);
        }
    }
}
