// Host's part of the engine: builds the scene in code, runs frames, plays the pointer and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Dreamteck.Splines;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    /// <summary>
    /// Build always writes this into Application.identifier; its own argument goes only to the
    /// SecurityManager, so a test can hand it another.
    /// </summary>
    public const string Identifier = "com.colourlanes.game";
    public const float FrameTime = 1f / 60;

    public SplineComputer track;
    public Camera camera;
    public Material red = new Material("Red"), green = new Material("Green"), yellow = new Material("Yellow");
    public GameObject ballOnRoadPrefab, playerSphere, scripts;
    public Player player;
    public GameManager gameManager;
    public UIManager ui;

    static T Add<T>(string name) where T : Component, new() {
        return new GameObject(name).AddComponent<T>();
    }

    /// <summary>
    /// All followers share the one track; applyPosition makes SetPercent also move the owner's
    /// transform.
    /// </summary>
    SplineFollower Follower(GameObject owner) {
        SplineFollower follower = owner.AddComponent<SplineFollower>();
        follower.computer = track;
        follower.applyPosition = true;
        return follower;
    }

    public static Scene Build(string appIdentifier) {
        // Clears the engine's static lists, clock, input and quit flag, so a rebuilt scene never
        // updates the previous scene's behaviours.
        Engine.Reset();
        Application.identifier = Identifier;
        Scene scene = new Scene();
        scene.track = Add<SplineComputer>("Track");
        // A closed square of side 250: the loop is 1000 units long, so a percent of 0.001 is one
        // unit.
        scene.track.points = new[] { new Vector3(0, 0, 0), new Vector3(250, 0, 0), new Vector3(250, 250, 0), new Vector3(0, 250, 0) };
        scene.track.isClosed = true;
        scene.camera = Camera.main = Add<Camera>("Main Camera");
        scene.camera.pixelWidth = 1000;
        scene.camera.pixelHeight = 2000;

        // Kept inactive, so its Block's Awake does not run; copies start inactive too and run
        // Awake once set active.
        scene.ballOnRoadPrefab = new GameObject("Ball");
        scene.ballOnRoadPrefab.SetActive(false);
        scene.ballOnRoadPrefab.AddComponent<MeshRenderer>();
        scene.Follower(scene.ballOnRoadPrefab);
        scene.ballOnRoadPrefab.AddComponent<Block>();

        GameObject playerObject = new GameObject("Player");
        scene.Follower(playerObject).autoFollow = true;
        scene.player = playerObject.AddComponent<Player>();
        scene.playerSphere = Add<MeshRenderer>("PlayerSphere").gameObject;

        scene.scripts = new GameObject("Scripts");
        // Scripts is active, so any Awake runs here before the fields below are set; Start waits
        // for the first Frame, when all of them are in place.
        GameManager gameManager = scene.gameManager = scene.scripts.AddComponent<GameManager>();
        gameManager.redMaterial = scene.red;
        gameManager.greenMaterial = scene.green;
        gameManager.yellowMaterial = scene.yellow;
        gameManager.ballOnRoadPrefab = scene.ballOnRoadPrefab;
        gameManager.playerSphere = scene.playerSphere;
        gameManager.player = scene.player;
        UIManager ui = scene.ui = scene.scripts.AddComponent<UIManager>();
        ui.gameLogo = Add<Image>("logo");
        ui.dragAnimGo = new GameObject("drag hint");
        ui.tapToStartText = Add<Text>("tap to start");
        ui.bestImage = Add<Image>("best image");
        ui.bestLevelText = Add<Text>("best level");
        ui.bestScoreText = Add<Text>("best score");
        ui.ingameScoreText = Add<Text>("score");
        ui.ingameScoreText.gameObject.SetActive(false);

        SecurityManager security = Add<SecurityManager>("Security");
        security.scriptsGameObject = scene.scripts;
        security.appIdentifier = appIdentifier;
        return scene;
    }

    public void Frame() {
        Engine.Frame(FrameTime);
    }

    public void Wait(double seconds) {
        // Rounds to whole 1/60 s frames: 0.5 s is 30 frames, 0.15 s is 9; zero or less runs none,
        // and a quit stops the loop early.
        for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0 && !Application.quitRequested; frames--) {
            Frame();
        }
    }

    /// <summary>
    /// Starts a game only from the main menu, calling it directly rather than through Input.
    /// </summary>
    public void Tap() {
        if (gameManager.gameState == GameStates.MAINMENU) {
            gameManager.startGame();
        }
    }

    /// <summary>
    /// Step 0 presses at the screen centre, then the pointer moves a quarter of dx each frame, so
    /// dx 100 visits x 500 to 600; one more frame releases.
    /// </summary>
    public void Drag(float dx) {
        Vector3 centre = new Vector3(camera.pixelWidth / 2, camera.pixelHeight / 2, 0);
        Input.mouseHeld = true;
        for (int step = 0; step <= 4; step++) {
            Input.mousePosition = centre + new Vector3(dx * step / 4, 0, 0);
            Frame();
        }
        Input.mouseHeld = false;
        Frame();
    }

    public string Describe() {
        double at = player.follower.result.percent;
        List<string> items = new List<string>();
        foreach (Component item in new Component[] { ui.gameLogo, ui.dragAnimGo.transform, ui.tapToStartText, ui.bestImage, ui.bestLevelText, ui.bestScoreText, ui.ingameScoreText }) {
            if (item.gameObject.activeSelf) {
                items.Add(item.gameObject.name + (item is Text { text: string text } ? " " + text : ""));
            }
        }
        string screen = $"[{Engine.time:0.00} s] {gameManager.gameState}\nui: {string.Join(", ", items)}"
            + $"\nplayer: {playerSphere.GetComponent<MeshRenderer>().material.name}, lane offset {player.follower.offset.x:0.00}, at {at:0.0000}\nrows ahead:";
        // Runs of consecutive balls in one lane, 0.001 apart: start percent, lane offset, colour
        // name and ball count.
        List<(double start, float lane, string colour, int count)> lanes = new List<(double, float, string, int)>();
        foreach (Block b in gameManager.blockList) {
            double percent = b.splineFollower.result.percent;
            var last = lanes.LastOrDefault();
            // Joins the last run when the lane matches and the ball sits at start plus count times
            // 0.001 within 0.0002: start 0.2000 with 2 balls takes a ball at 0.2020.
            if (lanes.Count > 0 && last.lane == b.splineFollower.offset.x && Math.Abs(percent - last.start - last.count * 0.001) < 0.0002) {
                lanes[^1] = (last.start, last.lane, last.colour, last.count + 1);
            } else {
                lanes.Add((percent, b.splineFollower.offset.x, b.GetComponent<MeshRenderer>().material.name, 1));
            }
        }
        int rows = 0;
        for (int i = 0; i < lanes.Count; i++) {
            // Distance ahead wrapped into one loop and made non-negative, since C# % keeps the
            // sign: a run at 0.003 with the player at 0.99 is 0.013 ahead; half a loop or more is
            // skipped.
            if (((lanes[i].start - at) % 1 + 1) % 1 >= 0.5) {
                continue;
            }
            // Runs starting within 0.0002 of the previous one share a line; a sixth row stops the
            // listing.
            if (i == 0 || Math.Abs(lanes[i].start - lanes[i - 1].start) > 0.0002) {
                if (++rows > 5) {
                    break;
                }
                screen += $"\n  {lanes[i].start:0.0000}:";
            }
            // Offset over 0.2, rounded, plus one picks the letter: -0.2 is L, 0 is M, 0.2 is R.
            screen += $" {"LMR"[(int)Math.Round(lanes[i].lane / 0.2f) + 1]} {lanes[i].colour} x{lanes[i].count}";
        }
        return screen;
    }
}
