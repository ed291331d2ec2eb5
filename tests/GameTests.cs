using System;
using System.IO;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // Every section has an obstacle: standing in the way when blocked, else swinging far aside.
    private static Game Started(bool blocked)
    {
        var game = new Game(1);
        game.obstacle.GetComponent<DOTweenAnimation>().enabled = !blocked;
        game.obstacle.transform.localPosition = new Vector3(blocked ? 0 : -20, 0, -3);
        // Engine.Set writes the generator's sections field by name, so every section that start
        // builds comes from obstacleSection and carries the obstacle set up just above.
        Engine.Set(game.generator, "sections", new[] { game.obstacleSection });
        game.Command("start");
        return game;
    }

    private static StringWriter Capture()
    {
        var log = new StringWriter();
        // Both streams go to one writer because Debug.Log writes to Console.Out and Debug.LogError
        // writes to Console.Error with an "Error: " prefix.
        Console.SetOut(log);
        Console.SetError(log);
        return log;
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
    {
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Throws unless FindObjectsOfType returns exactly one component of that type, so a stray
    /// second instance fails the test.
    /// </summary>
    private static T Single<T>() where T : Component => Object.FindObjectsOfType<T>().Single();

    [Fact]
    public void StartGeneratesFiveLinkedSections()
    {
        var game = new Game(1);
        game.Command("start");
        var bases = game.generator.transform.Cast<Transform>().Select(s => s.GetComponentInChildren<PlayerBase>()).ToList();
        Assert.Equal(5, bases.Count);
        // Checks by index that each of the first four bases links to the base after it, so the
        // chain runs in child order.
        Assert.All(bases.Take(4), (b, i) => Assert.Same(bases[i + 1], b.NextBase));
        Assert.Same(bases[0], game.player.CurrentBase);
        Assert.Equal(("1", "2"), (game.levelText.text, game.nextLevelText.text));
    }

    [Theory, InlineData("tap"), InlineData("touch")]
    public void DashLandsOnTheNextBaseAndFreezesTheOneLeft(string command)
    {
        var game = Started(blocked: false);
        var left = game.player.CurrentBase;
        var reached = left.NextBase;
        // Taken before any dash, so the freeze checks below follow the obstacle in the section
        // that the first dash reaches.
        var obstacle = reached.transform.parent.GetComponentInChildren<SphereCollider>().transform;
        game.Command(command);
        Assert.Same(reached.transform, game.player.transform.parent);
        Near(reached.transform.position, game.player.transform.position);
        Assert.Equal(1, game.score.value);
        Assert.Equal("+1", game.container.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.False(left.GetComponent<LineRenderer>().enabled);
        // One dash adds one section: the five from start plus one makes six.
        Assert.Equal(6, game.generator.transform.childCount);
        Near(reached.transform.parent.position, game.spline.KeyPoints[0].Position);
        Near(reached.NextBase.transform.parent.position, game.spline.KeyPoints[1].Position);
        // The expected camera position is the spline's second key point plus (0, 4, -8) turned by
        // the reached section's rotation, so the offset is measured in that section's frame.
        Near(game.spline.KeyPoints[1].Position + reached.transform.parent.rotation * new Vector3(0, 4, -8), game.cameraTransform.position);

        // The second dash leaves the reached base; half a second later the obstacle in its section
        // has lost its Collider and its tween, and it stays within 1e-3 of where it stood.
        game.Command(command);
        var frozenAt = obstacle.localPosition;
        game.Command("wait 0.5");
        Assert.Null(obstacle.GetComponent<Collider>());
        Assert.Null(obstacle.GetComponent<DOTweenAnimation>());
        Near(frozenAt, obstacle.localPosition, 1e-3f);

        var target = game.player.CurrentBase.NextBase;
        // A Space press is queued in Input.keysDown before the 0.1 s wait; the check is that
        // afterwards the player sits on target, the base after the current one, and no further.
        Input.keysDown.Add(KeyCode.Space);
        game.Wait(0.1f);
        game.Command(command);
        Assert.Same(target.transform, game.player.transform.parent);
    }

    [Fact]
    public void ComboDoublesPointsUntilItsWindowLapses()
    {
        var game = Started(blocked: false);
        game.Command("tap");
        game.Command("tap");
        // Worked: the first tap scores 1 at multiplier 1 and the second scores 2 at the doubled
        // multiplier, which gives 3.
        Assert.Equal(3, game.score.value);
        Assert.InRange(game.comboBar.fillAmount, 0.01f, 0.99f);
        // After 1.5 s the multiplier is still 2; after 2 s in total it is back to 1 and the combo
        // timer variable is null, so the window lapses between those two checks.
        game.Command("wait 1.5");
        Assert.Equal(2, game.multiplier.value);
        game.Command("wait 0.5");
        Assert.Equal(1, game.multiplier.value);
        Assert.Null(game.comboTimer.value);
    }

    [Fact]
    public void LevelUpDropsTheOvershootAndChangesColours()
    {
        var game = Started(blocked: false);
        game.settings.colorSchemes = game.settings.colorSchemes.Skip(1).ToArray();
        // Four dashes and half a second reach level 2, and the test expects the score to start
        // again at 0 rather than carry the overshoot.
        for (int i = 0; i < 4; i++)
        {
            game.Command("tap");
        }
        game.Command("wait 0.5");
        Assert.Equal((2, 0), (game.level.value, game.score.value));
        Assert.Equal(("2", "3", 0f), (game.levelText.text, game.nextLevelText.text, game.progressBar.fillAmount));
        var scheme = game.settings.currentColorScheme;
        // Colours are compared as strings, which round each channel to three decimals, so tiny
        // float differences do not fail the check.
        Assert.Equal(scheme.playerColor.ToString(), Game.GlowColor(game.player.gameObject).ToString());
        Assert.All(Object.FindObjectsOfType<SphereCollider>().Where(c => c.gameObject.layer == Game.ObstacleLayer),
            c => Assert.Equal(scheme.obstaclesColor.ToString(), Game.GlowColor(c.gameObject).ToString()));

        // After the canvas is switched off and on, one more point and one frame later must give a
        // progress fill just above zero, between 0.001 and 0.1.
        var canvas = game.levelText.transform.parent.gameObject;
        canvas.SetActive(false);
        canvas.SetActive(true);
        Single<LevelingManager>().ScoreUp();
        game.Wait(Game.Frame);
        Assert.InRange(game.progressBar.fillAmount, 0.001f, 0.1f);
    }

    [Fact]
    public void HittingAnObstacleEndsTheGame()
    {
        var game = Started(blocked: true);
        var log = Capture();
        // The hit is logged at once while Time.timeScale is still 1; by 0.5 s the player has
        // shrunk to zero scale, timeScale is 0 and the highest level, 1, is saved.
        game.Command("tap");
        Assert.Contains("Hit an obstacle!", log.ToString());
        Assert.Equal(1, Time.timeScale);
        game.Command("wait 0.5");
        Near(Vector3.zero, game.player.transform.localScale);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt(LevelingManager.k_PrefsHighestLevel));
        // GAME OVER appears only after the third half-second wait, so it is logged between 1 and
        // 1.5 s after the hit.
        game.Command("wait 0.5");
        Assert.DoesNotContain("GAME OVER", log.ToString());
        game.Command("wait 0.5");
        Assert.Contains("GAME OVER", log.ToString());
    }

    [Fact]
    public void RestartStartsANewRunAtTheHighestLevel()
    {
        var game = Started(blocked: true);
        // The saved highest level is raised to 3 before the run ends, and the restarted run is
        // expected to begin at level 3.
        PlayerPrefs.SetInt(LevelingManager.k_PrefsHighestLevel, 3);
        game.Command("tap");
        game.Command("wait 2");
        // The template obstacle is moved aside again so that the sections built by restart leave
        // the way clear and the first tap after it scores.
        game.obstacle.transform.localPosition = new Vector3(-20, 0, -3);
        game.Command("restart");
        Assert.Equal(5, game.generator.transform.childCount);
        Near(Vector3.zero, game.player.transform.position);
        Near(Vector3.one, game.player.transform.localScale);
        Assert.Equal((0, 3, 0f), (game.score.value, game.level.value, game.comboBar.fillAmount));
        game.Command("tap");
        Assert.Equal(1, game.score.value);
    }

    [Fact]
    public void PopUpShowsTheMultiplierFadesRisesAndGoes()
    {
        var game = Started(blocked: false);
        Input.keysDown.Add(KeyCode.Space);
        // Frames run until the pop-up from the Space dash appears under the container, for at most
        // 30 frames.
        for (int frame = 0; frame < 30 && game.container.childCount == 0; frame++)
        {
            game.Wait(Game.Frame);
        }
        var popup = game.container.Cast<Transform>().Single();
        var text = popup.GetComponentInChildren<TextMeshProUGUI>();
        Assert.Equal("+1", text.text);
        Vector3 start = popup.position, end = start;
        float age = 0;
        // The loop ends when popup tests false or after 2 s; end is read before each wait, so it
        // keeps the last position seen while the pop-up still existed.
        for (; popup && age < 2; age += Game.Frame)
        {
            end = popup.position;
            game.Wait(Game.Frame);
        }
        Assert.InRange(age, 1.05f, 1.15f);
        Near(start + new Vector3(0, 100, 0), end, 1);
        // The text component is still referenced after the pop-up goes, so its last colour can be
        // checked: fully transparent.
        Assert.Equal(Color.clear.ToString(), text.color.ToString());
    }

    [Fact]
    public void LineAndRiderFollowAMovingBase()
    {
        var game = new Game(1);
        Engine.Set(game.generator, "sections", new[] { game.movingSection });
        game.Command("start");
        var line = game.player.CurrentBase.GetComponent<LineRenderer>();
        var next = game.player.CurrentBase.NextBase.transform;
        var before = next.position;
        game.Command("wait 0.5");
        Assert.True((next.position - before).magnitude > 0.5f);
        // Position 1 of the line must track the moving next base to within 0.1.
        Near(next.position, line.GetPosition(1), 0.1f);
        game.Command("tap");
        var riding = game.player.transform.position;
        // After the dash the player rides the moving base: it moves more than 0.5 in half a second
        // and stays at the base's position.
        game.Command("wait 0.5");
        Assert.True((game.player.transform.position - riding).magnitude > 0.5f);
        Near(next.position, game.player.transform.position);
    }

    [Fact]
    public void SectionCountLabelShowsTheGeneratorsChildren()
    {
        var game = Started(blocked: false);
        game.Command("tap");
        Assert.Equal("6", game.sectionCountText.text);
    }

    [Fact]
    public void FacebookReportsTheLaunchAndEachResume()
    {
        var log = Capture();
        // Counts activations as the number of pieces the log splits into at the message, minus
        // one.
        int Activations() => log.ToString().Split("Facebook: app activated").Length - 1;
        var game = new Game(1);
        game.Command("pause");
        // By the first pause one activation has been logged, and resume adds exactly one more.
        Assert.Equal(1, Activations());
        game.Command("resume");
        Assert.Equal(2, Activations());
        var second = new GameObject("second").AddComponent<FacebookInit>();
        game.Command("wait 0.1");
        // A second FacebookInit added later no longer exists after 0.1 s.
        Assert.True(second == null);
    }

    [Fact]
    public void SelectingASchemeWithNoneLogsAndKeepsTheCurrent()
    {
        var settings = ScriptableObject.CreateInstance<GameSettings>();
        var current = settings.currentColorScheme = ScriptableObject.CreateInstance<PB3DColorScheme>();
        var log = Capture();
        settings.SelectNewColorScheme();
        Assert.Same(current, settings.currentColorScheme);
        Assert.Contains("Error: No color schemes", log.ToString());
    }

    [Fact]
    public void LevelingTruncatesTheMultiplierAndNeverLowersTheSavedLevel()
    {
        var game = new Game(1);
        Assert.Equal(1, game.level.value);
        game.multiplier.value = 2.5f;
        Single<LevelingManager>().ScoreUp();
        // Worked: a multiplier of 2.5 adds 2 points, so ScoreUp drops the fraction; below, a saved
        // 5 stays 5 when level 1 is saved.
        Assert.Equal(2, game.score.value);
        PlayerPrefs.SetInt(LevelingManager.k_PrefsHighestLevel, 5);
        Single<LevelingManager>().SaveHighLevel();
        Assert.Equal(5, PlayerPrefs.GetInt(LevelingManager.k_PrefsHighestLevel));
    }

    [Fact]
    public void IgnoringObstaclesDashesThroughABlockedWay()
    {
        var game = Started(blocked: true);
        game.player.debug_ignoreObstacles = true;
        game.Command("tap");
        Assert.Equal(1, game.score.value);
    }

    [Theory, InlineData(10, 1.74f), InlineData(-10, -1.74f)]
    public void ATiltedSectionSitsUpOrDownTheWay(float tilt, float height)
    {
        var game = new Game(1);
        // Pinning both x limits to the tilt and both y limits to 0 fixes where the next section
        // lands in the first section's local space: a positive tilt lifts it by 1.74, a negative
        // one lowers it by the same amount, with 9.92 forward in both cases.
        game.settings.xAxisRotationMinMax = new Vector2(tilt, tilt);
        game.settings.yAxisRotationMinMax = new Vector2(0, 0);
        game.Command("start");
        var first = game.player.CurrentBase.transform.parent;
        Near(new Vector3(0, height, 9.92f), first.InverseTransformPoint(game.player.CurrentBase.NextBase.transform.parent.position));
    }

    [Fact]
    public void TheFirstSplineUpdateKeepsTheInitialCurve()
    {
        var game = new Game(1);
        game.Command("start");
        Near(game.player.CurrentBase.transform.parent.position, game.spline.KeyPoints[0].Position);
        Near(game.player.CurrentBase.NextBase.transform.parent.position, game.spline.KeyPoints[1].Position);
        // The handles lie 7 units behind and 7 ahead of the second key point along its local z.
        Near(new Vector3(0, 0, -7), game.spline.KeyPoints[1].LeftHandleLocalPosition);
        Near(new Vector3(0, 0, 7), game.spline.KeyPoints[1].RightHandleLocalPosition);
    }

    [Fact]
    public void NegativeCameraSpeedsBecomeZero()
    {
        var follow = new GameObject().AddComponent<CameraFollow>();
        // Engine.Set takes name-value pairs and writes the fields by name; both negative speeds
        // must read back as 0.
        Engine.Set(follow, "camPositionTweenSpeed", -1f, "camRotationTweenSpeed", -2f);
        Assert.Equal((0f, 0f), (follow.camPositionTweenSpeed, follow.camRotationTweenSpeed));
    }

    [Fact]
    public void ComboBarKeepsItsFillWithoutATimerUntilReset()
    {
        var game = new Game(1);
        game.comboBar.fillAmount = 0.7f;
        // With no combo running, the 0.7 fill must survive 0.1 s unchanged until Reset zeroes it.
        game.Command("wait 0.1");
        Assert.Equal(0.7f, game.comboBar.fillAmount);
        Single<UIComboBar>().Reset();
        Assert.Equal(0, game.comboBar.fillAmount);
    }

    [Fact]
    public void ColourTweenSkipsADestroyedRenderer()
    {
        var game = new Game(1);
        var log = Capture();
        game.player.GetComponent<MaterialColorSchemeSetter>().ChangeColor();
        Object.Destroy(game.player.GetComponent<Renderer>());
        game.Command("wait 1");
        Assert.DoesNotContain("Error", log.ToString());
    }

    [Fact]
    public void SettingsSingletonFindsTheAssetOnceItExists()
    {
        Engine.Clear();
        // After Engine.Clear, Instance is null; once a GameSettings is created, the next read
        // returns that same object.
        Assert.Null(GameSettings.Instance);
        var settings = ScriptableObject.CreateInstance<GameSettings>();
        Assert.Same(settings, GameSettings.Instance);
    }
}
