/*
 * Switches between menu and in-game widgets when GameManager calls startGame and endGame. It
 * blinks the tap-to-start text with a coroutine while in the menu, shows the best values from
 * Items, and records a new best score as soon as it is beaten.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public Image gameLogo;
    public GameObject dragAnimGo;
    public Text tapToStartText;
    public Image bestImage;
    public Text bestLevelText;
    public Text bestScoreText;

    public Text ingameScoreText;

    public static UIManager instance;
    private void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start () {
        // Started by name so that startGame can stop it with StopCoroutine using the same string.
        StartCoroutine("flashTapToStartText");
        bestLevelText.text = "" + Items.BestLevel;
        bestScoreText.text = "" + Items.BestScore;
    }

    /// <summary>
    /// Toggles every 0.5 s, so the text is shown for half a second and hidden for half a second.
    /// </summary>
    IEnumerator flashTapToStartText() {
        bool state = true;
        tapToStartText.gameObject.SetActive(true);
        while (true) {
            yield return new WaitForSeconds(0.5f);
            tapToStartText.gameObject.SetActive(state);
            state = !state;
        }
    }

    // Update is called once per frame
    void Update () {
		
	}

    public void startGame() {
        StopCoroutine("flashTapToStartText");
        gameLogo.gameObject.SetActive(false);
        dragAnimGo.SetActive(false);
        tapToStartText.gameObject.SetActive(false);
        bestImage.gameObject.SetActive(false);
        bestLevelText.gameObject.SetActive(false);
        bestScoreText.gameObject.SetActive(false);
        tapToStartText.gameObject.SetActive(false);
        ingameScoreText.gameObject.SetActive(true);
        ingameScoreText.text = "0";
    }

    public void endGame() {
        gameLogo.gameObject.SetActive(true);
        dragAnimGo.SetActive(true);
        tapToStartText.gameObject.SetActive(true);
        bestImage.gameObject.SetActive(true);
        bestLevelText.gameObject.SetActive(true);
        bestScoreText.gameObject.SetActive(true);
        tapToStartText.gameObject.SetActive(true);
        ingameScoreText.gameObject.SetActive(false);
        StartCoroutine("flashTapToStartText");
    }

    public void updateScore(int score) {
        ingameScoreText.text = "" + score;
        // Saves a new best right away during play, not when the round ends.
        if (score > Items.BestScore) {
            Items.BestScore = score;
            bestScoreText.text = "" + score;
        }
    }
}
