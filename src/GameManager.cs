/*
 * Runs one round of a lane game on a looping spline. The player gets one of three colours, and
 * rows of coloured balls are laid ahead of the player's spline percent across three lanes. Each
 * frame in play, balls the player passed long ago are removed, then a ball just ahead in the
 * player's lane is treated as a hit: the same colour scores, any other colour ends the round.
 * Start lays an idle map in the menu state, startGame runs the row generator, and endGame clears
 * every ball and lays a fresh map. Most steps share blockList and lastGeneratedPercentage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using System.Linq;

/// <summary>
/// One value per ball material; a hit compares the player's value with the ball's.
/// </summary>
public enum BallColorType {
    RED,
    GREEN,
    YELLOW
}

public enum GameStates {
    MAINMENU,
    INGAME
}

public class GameManager : MonoBehaviour {
    public Material redMaterial;
    public Material greenMaterial;
    public Material yellowMaterial;
    private Color myBallColor;

    public GameObject ballOnRoadPrefab;
    public GameObject playerSphere;
    public Player player;

    public GameStates gameState;
    private bool isFirst = true;

    private BallColorType myBallColorType;

    /// <summary>
    /// Spline percent, from 0 to 1, of the most recently laid row; the generator measures the
    /// player's lead against it.
    /// </summary>
    public float lastGeneratedPercentage;
    /// <summary>
    /// Every live ball. Loops that remove entries iterate a ToList copy so that Remove does not
    /// break the enumeration.
    /// </summary>
    public List<Block> blockList;

    private int score;

    /// <summary>
    /// Set in Awake, so other scripts can reach it from their Start onward; Player.Update reads
    /// gameState through it.
    /// </summary>
    public static GameManager instance;

    private void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start() {
        gameState = GameStates.MAINMENU;
        setMyColor();

        blockList = new List<Block>();
        buildInitialMap();

        Debug.Log(" $$$ Last gen : " + lastGeneratedPercentage);
    }

    // Update is called once per frame
    void Update() {
        if (gameState == GameStates.INGAME) {
            // Iterates a copy because balls are removed inside the loop.
            foreach (Block b in blockList.ToList<Block>()) {
                double ballPercent = b.splineFollower.result.percent;
                // How far the player is past the ball round the loop. Rows are laid less than 0.1
                // ahead, so 0.9 or more past is a ball ahead that wrapped past 1.
                double passed = (player.follower.result.percent - ballPercent + 1) % 1;

                // Only balls at least half a loop behind are removed here. For example, with the
                // player at 0.80 and a ball at 0.25, passed is 0.55, so the ball goes.
                if (passed >= 0.5f && passed < 0.9f) {
                    Destroy(b.gameObject);
                    blockList.Remove(b);
                }
            }

            // Runs after the cleanup, so removed balls are never tested.
            checkForCollision();
        }
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so randomPick is 1, 2 or 3, and each case
    /// sets both the colour type and the sphere's material.
    /// </summary>
    public void setMyColor() {
        int randomPick = Random.Range(1, 4);
        switch (randomPick) {
            case 1:
                myBallColorType = BallColorType.YELLOW;
                playerSphere.GetComponent<MeshRenderer>().material = yellowMaterial;
                break;
            case 2:
                myBallColorType = BallColorType.RED;
                playerSphere.GetComponent<MeshRenderer>().material = redMaterial;
                break;
            case 3:
                myBallColorType = BallColorType.GREEN;
                playerSphere.GetComponent<MeshRenderer>().material = greenMaterial;
                break;
        }
    }

    /// <summary>
    /// The named StopCoroutine before StartCoroutine keeps a second call from running two
    /// generators at once.
    /// </summary>
    public void startGame() {
        score = 0;

        Debug.Log(" $$$ start GAme clicked.");
        gameState = GameStates.INGAME;
        UIManager.instance.startGame();
        player.startPlayer();

        isFirst = true;

        Debug.Log(" $$$ lastGeneratedPercentage : " + lastGeneratedPercentage);
        StopCoroutine("blockGenerator");
        StartCoroutine("blockGenerator");
    }

    /// <summary>
    /// Destroys every ball, stops the generator, returns to the menu, centres and halts the player,
    /// then lays a new map from the player's current percent and picks a new colour.
    /// </summary>
    public void endGame() {
        Debug.Log(" $$$ Game Over");

        // Destroy runs over a copy; Clear then empties the list itself.
        foreach (Block b in blockList.ToList<Block>()) {
            Destroy(b.gameObject);
        }
        blockList.Clear();

        StopCoroutine("blockGenerator");

        gameState = GameStates.MAINMENU;
        UIManager.instance.endGame();
        player.centerPlayer();
        player.stopPlayer();

        Debug.Log(" $$$ For End Game : " + lastGeneratedPercentage);
        buildInitialMap();
        setMyColor();
    }

    /// <summary>
    /// Every second, lays one new row, but only when the last row is at most 0.030 ahead of the
    /// player; otherwise it waits for the next tick.
    /// </summary>
    IEnumerator blockGenerator() {
        while (true) {
            yield return new WaitForSeconds(1.0f);
            
            Debug.Log(" $$$ lastGeneratedPercentage : " + lastGeneratedPercentage);
            Debug.Log(" $$$ player.follower.lastClippedPercent : " + player.follower.result.percent);
            double ahead = lastGeneratedPercentage - player.follower.result.percent;
            // A row wrapped past 1 while the player is still near the end is only a little ahead.
            if (ahead < -0.5f) {
                ahead++;
            }
            // For example, with the last row at 0.02 and the player at 0.98, ahead is -0.96 and
            // becomes 0.04 after the wrap, so this tick is skipped.
            if (ahead > 0.030f) {
                continue;
            }

            // Moves forward 0.005 to 0.010 and wraps past 1; for example, 0.995 plus 0.008 gives
            // 1.003, which becomes 0.003.
            lastGeneratedPercentage = lastGeneratedPercentage + UnityEngine.Random.Range(0.005f, 0.010f);
            if (lastGeneratedPercentage > 1) {
                lastGeneratedPercentage--;
            }

            int counter = 0;
            int maxRepetitive = 1;
            // Balls per lane in this row: 1, 3 or 5.
            int randomness = Random.Range(1, 4);
            if (randomness == 1) {
                maxRepetitive = 1;
            } else if (randomness == 2) {
                maxRepetitive = 3;
            } else if (randomness == 3) {
                maxRepetitive = 5;
            }

            List<Material> randomColorList = new List<Material>();
            randomColorList.Add(redMaterial);
            randomColorList.Add(greenMaterial);
            randomColorList.Add(yellowMaterial);
            // Sorting by fresh Guids shuffles the three materials, so each lane gets a different
            // colour and exactly one lane matches the player.
            randomColorList = randomColorList.OrderBy(a => System.Guid.NewGuid()).ToList();

            for (int i = 0; i < 3; i++) {
                Material randomlySelectedMaterial = randomColorList[i];
                counter = 0;
                while (counter < maxRepetitive) {
                    GameObject ball = Instantiate(ballOnRoadPrefab, Vector2.zero, Quaternion.identity);
                    ball.SetActive(true);
                    Block ballBase = ball.GetComponent<Block>();

                    // Defaults to RED, and the material comparison below overrides it for green or
                    // yellow.
                    ballBase.ballColorType = BallColorType.RED;
                    if (randomlySelectedMaterial == greenMaterial) {
                        ballBase.ballColorType = BallColorType.GREEN;
                    } else if (randomlySelectedMaterial == yellowMaterial) {
                        ballBase.ballColorType = BallColorType.YELLOW;
                    }
                    ball.GetComponent<MeshRenderer>().material = randomlySelectedMaterial;

                    SplineFollower follower = ballBase.splineFollower;
                    // With autoFollow off, the ball stays at the percent that SetPercent gives it.
                    follower.autoFollow = false;
                    // Lanes sit at -0.2, 0 and 0.2. These float sums come out exactly, so the ==
                    // tests in checkForCollision match them.
                    float xPos = -0.2f + i * 0.2f;
                    follower.applyPosition = true;
                    follower.offset = new Vector2(xPos, 0.10f);
                    follower.customOffsets.AddKey(new Vector2(xPos, 0f), xPos, xPos, xPos);
                    // Balls in a lane are spaced 0.001 apart; five balls from 0.400 span 0.400 to
                    // 0.404.
                    follower.SetPercent(lastGeneratedPercentage + counter * 0.001f);
                    blockList.Add(ballBase);
                    counter++;
                }
            }
        }
    }

    /// <summary>
    /// Lays five rows starting 0.005 past the player, in the same way as blockGenerator; called
    /// from Start and endGame.
    /// </summary>
    private void buildInitialMap() {
        lastGeneratedPercentage = (float)player.follower.result.percent + 0.005f;

        for (int i = 0; i < 5; i++) {
            lastGeneratedPercentage = lastGeneratedPercentage + UnityEngine.Random.Range(0.005f, 0.010f);
            if (lastGeneratedPercentage > 1) {
                lastGeneratedPercentage--;
            }

            int counter = 0;
            int maxRepetitive = 1;
            int randomness = Random.Range(1, 4);
            if (randomness == 1) {
                maxRepetitive = 1;
            } else if (randomness == 2) {
                maxRepetitive = 3;
            } else if (randomness == 3) {
                maxRepetitive = 5;
            }

            List<Material> randomColorList = new List<Material>();
            randomColorList.Add(redMaterial);
            randomColorList.Add(greenMaterial);
            randomColorList.Add(yellowMaterial);
            randomColorList = randomColorList.OrderBy(a => System.Guid.NewGuid()).ToList();

            for (int j = 0; j < 3; j++) {
                Material randomlySelectedMaterial = randomColorList[j];
                counter = 0;
                while (counter < maxRepetitive) {
                    GameObject ball = Instantiate(ballOnRoadPrefab, Vector2.zero, Quaternion.identity);
                    ball.SetActive(true);
                    Block ballBase = ball.GetComponent<Block>();

                    ballBase.ballColorType = BallColorType.RED;
                    if (randomlySelectedMaterial == greenMaterial) {
                        ballBase.ballColorType = BallColorType.GREEN;
                    } else if (randomlySelectedMaterial == yellowMaterial) {
                        ballBase.ballColorType = BallColorType.YELLOW;
                    }
                    ball.GetComponent<MeshRenderer>().material = randomlySelectedMaterial;

                    SplineFollower follower = ballBase.splineFollower;
                    follower.autoFollow = false;
                    float xPos = -0.2f + j * 0.2f;
                    follower.applyPosition = true;
                    follower.offset = new Vector2(xPos, 0.10f);
                    follower.customOffsets.AddKey(new Vector2(xPos, 0f), xPos, xPos, xPos);
                    follower.SetPercent(lastGeneratedPercentage + counter * 0.001f);
                    blockList.Add(ballBase);
                    counter++;
                }
            }

            // Moves past the row's last ball before the next gap, for example by 0.005 for five
            // balls per lane.
            lastGeneratedPercentage += maxRepetitive * 0.001f;
        }
    }

    /// <summary>
    /// Tests each ball less than 0.001 ahead of the player. The player's offset picks a lane: above
    /// 0.15 is right, below -0.15 is left, and anything between is the middle. For example, offset
    /// 0.3 hits a ball at 0.2, while offset 0.1 does not.
    /// </summary>
    public void checkForCollision() {
        foreach (Block b in blockList.ToList<Block>()) {
            float otherPercent = (float)b.splineFollower.result.percent;
            float playerPercent = (float)player.follower.result.percent;
            float ahead = otherPercent - playerPercent;

            if (ahead > 0 && ahead < 0.001f) {
                Debug.Log(" $$$ Mine is : " + myBallColorType);
                Debug.Log(" $$$ Hit one is : " + b.ballColorType);

                Debug.Log(" $$$ player.follower.offset.x : " + player.follower.offset.x);
                Debug.Log(" $$$ b.splineFollower.offset.x : " + b.splineFollower.offset.x);

                float playerOffsetX = player.follower.offset.x;
                float otherOffsetX = b.splineFollower.offset.x;
                if ((playerOffsetX > 0.15f && otherOffsetX == 0.2f)
                    || (playerOffsetX < -0.15f && otherOffsetX == -0.2f)
                    || (playerOffsetX > -0.15f && playerOffsetX < 0.15f && otherOffsetX == 0f)
                    ) {
                    Destroy(b.gameObject);
                    blockList.Remove(b);

                    // A matching colour adds a point and updates the UI; any other colour ends the
                    // round.
                    if (b.ballColorType == myBallColorType) {
                        Debug.Log(" $$$ Increment score");
                        score++;
                        UIManager.instance.updateScore(score);
                    } else {
                        endGame();
                    }

                    // Stops after one hit per frame. After endGame, the copy still holds the
                    // destroyed balls.
                    break;
                } else if (playerPercent >= otherPercent + 0.10f) {
                    Destroy(b.gameObject);
                    blockList.Remove(b); 
                }
            }
        }
    }
}
