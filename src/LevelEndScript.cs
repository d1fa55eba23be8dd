/*
 * Drives the end of a level from the shared GameManager.levelState. Each frame it refreshes the
 * HUD counters. On the first frame of Success or Failure it posts stats, shows the center panel
 * and plays a sound. On success, bonus balls fly from the screen centre to the top panel, one per
 * blingFreq, and each one adds to GameManager.numBalls; a tap then loads the next build scene, or
 * first shows an interstitial ad if one has loaded. On failure a tap restarts the game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using GoogleMobileAds.Api;
using System;
using System.Collections.Generic;

public class LevelEndScript : MonoBehaviour {

    /// <summary>
    /// Copied into GameManager.CurrentStage in Start, where MusicManager reads it to pick stage
    /// music.
    /// </summary>
    public GameManager.Stage Stage;
	AudioSource audioSource;
	float origPitch;
	public AudioClip blingSound;
	public AudioClip winSound;
	public AudioClip loseSound;
	GameObject topPanel;
	GameObject livesText;
	TextMeshProUGUI livesTextText;
	GameObject coinsText;
	TextMeshProUGUI coinsTextText;
	GameObject stageText;
	TextMeshProUGUI stageTextText;
	GameObject highScorePanel;
	GameObject cratesText;
	TextMeshProUGUI cratesTextText;
	GameObject milkBottlesText;
	TextMeshProUGUI milkBottlesTextText;
	GameObject scoreText;
	TextMeshProUGUI scoreTextText;
	GameObject centerPanel;
	GameObject centerText;
    GameObject topRightPanel;
	bool tapDown;
	bool usingMouse = true;
	public float blingFreq = 0.2f;
	float successTime;
	public int numBallsToAdd = 1;
	/// <summary>
	/// Holds the hidden ball sprites for the bonus animation; index 0 is the one being flown, and
	/// it is removed after each bling.
	/// </summary>
	List<GameObject> newBalls = new List<GameObject>();
	FlingyCatsController flingyCatsController;
	GameObject newBall;
	Vector3 newBallStartPoint;
	Vector3 newBallTargetPoint;
	public bool ShowAdOnThisLevel;
	GoogleAdMobController googleAdMobController;
	/// <summary>
	/// canShowAd becomes true only when an ad has loaded; showingAd blocks tap handling while the
	/// ad is on screen.
	/// </summary>
	bool canShowAd = false;
	bool showingAd = false;
	DateTime startTime;
	int startLives;
	int startCoins;
	/// <summary>
	/// pendingGoingToNextScene records a scene change deferred while GameManager.loading is set;
	/// alreadyWentToNextScene keeps the load from running twice, e.g. after both a tap and an ad
	/// callback.
	/// </summary>
	bool pendingGoingToNextScene;
	bool alreadyWentToNextScene;

	void Start() {
        startTime = DateTime.Now;
		startLives = GameManager.numBalls;
		startCoins = GameManager.numCoins;
		GameManager.CurrentStage = Stage;
		GameManager.levelState = GameManager.LevelState.Playing;
		audioSource = GetComponent<AudioSource>();
		origPitch = audioSource.pitch;
		topPanel = GameManager.getDescendant(gameObject, "TopPanel");
		livesText = GameManager.getDescendant(topPanel, "LivesText");
		livesTextText = livesText.GetComponent<TextMeshProUGUI>();
		coinsText = GameManager.getDescendant(topPanel, "CoinsText");
		coinsTextText = coinsText.GetComponent<TextMeshProUGUI>();
		stageText = GameManager.getDescendant(topPanel, "StageText");
		stageTextText = stageText.GetComponent<TextMeshProUGUI>();
		centerPanel = GameManager.getDescendant(gameObject, "CenterPanel");
		centerText = GameManager.getDescendant(gameObject, "CenterText");
		topRightPanel = GameManager.getDescendant (gameObject, "TopRightPanel");
        
		highScorePanel = GameManager.getDescendant(gameObject, "HighScorePanel");
		if (highScorePanel != null) {
			cratesText = GameManager.getDescendant (highScorePanel, "CratesText");
			cratesTextText = cratesText.GetComponent<TextMeshProUGUI>();
			milkBottlesText = GameManager.getDescendant (gameObject, "MilkBottlesText");
			milkBottlesTextText = milkBottlesText.GetComponent<TextMeshProUGUI>();
			scoreText = GameManager.getDescendant (gameObject, "ScoreText");
			scoreTextText = scoreText.GetComponent<TextMeshProUGUI>();
		}

		// The panel starts hidden because Update treats an inactive panel as the sign that the
		// end-of-level setup has not run yet.
		centerPanel.SetActive (false);
		flingyCatsController = FindObjectOfType<FlingyCatsController>();
		// A template ball that has only a SpriteRenderer with the rubber ball prefab's sprite,
		// kept inactive until its turn to fly.
		newBall = new GameObject("NewBall");
		newBall.AddComponent<SpriteRenderer>().sprite = flingyCatsController.RubberBallPrefab.GetComponent<SpriteRenderer> ().sprite;
		newBall.SetActive(false);
		newBalls.Add (newBall);

		// The ad is requested here so it can load while the level is played; with no controller in
		// the scene the level skips the ad.
		if (ShowAdOnThisLevel) {
			googleAdMobController = FindObjectOfType<GoogleAdMobController>();
			if (googleAdMobController != null) {
				googleAdMobController.OnAdLoadedEvent.AddListener(OnAdLoaded);
				googleAdMobController.OnAdFailedToLoadEvent.AddListener(OnAdFailedToLoad);
				googleAdMobController.OnAdOpeningEvent.AddListener(OnAdOpening);
				googleAdMobController.OnAdFailedToShowEvent.AddListener(OnAdFailedToShow);
				googleAdMobController.OnAdClosedEvent.AddListener(OnAdClosed);
				googleAdMobController.OnAdLeavingApplicationEvent.AddListener(OnAdLeavingApplication);
				googleAdMobController.RequestAndLoadInterstitialAd();
			}
		}
	}
	
	void Update() {
		// PadLeft only fills to two digits: 5 shows as x 05, while 123 stays x 123.
		livesTextText.text = "x " + GameManager.numBalls.ToString ().PadLeft (2, '0');
		coinsTextText.text = "x " + GameManager.numCoins.ToString ().PadLeft (2, '0');
        stageTextText.text = "World 01" + " - " + GameManager.CurrentGameplayScene.ToString().PadLeft(2, '0');
		if (highScorePanel != null) {
			cratesTextText.text = "x " + GameManager.cratesBusted.ToString().PadLeft(2, '0');
			milkBottlesTextText.text = "x " + GameManager.bottlesBusted.ToString().PadLeft(2, '0');
			scoreTextText.text = GameManager.GetPlayerScore ().ToString ();
		}
		if (GameManager.levelState == GameManager.LevelState.Success) {
			// Runs once per level: activating the panel makes this check false on later frames.
			if (!centerPanel.activeSelf) {
				StartCoroutine (GameManager.postStats (startTime, startLives, startCoins));
				topRightPanel.SetActive (false);
				centerPanel.SetActive (true);
				// The first bling waits a second; with blingFreq 0.2 the first ball is added 1.2 s
				// after success.
				successTime = Time.time + 1;
				audioSource.PlayOneShot (winSound, 1);
				newBall.transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
				RectTransform panelRect = topPanel.GetComponent<RectTransform>();
				newBallTargetPoint = Camera.main.ScreenToWorldPoint(new Vector3(panelRect.offsetMax.x + panelRect.anchoredPosition.x, Screen.height));
				newBallTargetPoint.z = 0f;
				newBallStartPoint = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f));
				newBallStartPoint.z = 0f;
				// Starts from 1 because the template is already in the list, so with numBallsToAdd
				// 3 the list ends with 3 balls; Instantiate copies the template's inactive state.
				for (int i = 1; i < numBallsToAdd; ++i) {
					GameObject aNewBall = Instantiate (newBall);
					newBalls.Add (aNewBall);
				}
				audioSource.pitch = origPitch;
				// The last scene in the build settings wraps round to scene 0.
				if (SceneManager.GetActiveScene ().buildIndex == SceneManager.sceneCountInBuildSettings - 1) {
					GameManager.NextSceneToLoad = 0;
				} else {
					GameManager.NextSceneToLoad = SceneManager.GetActiveScene ().buildIndex + 1;
				}
			}
			// A release counts only after a press seen in this state, so a press held from before
			// the level ended is not taken as a tap; any touch switches detection from mouse to
			// touch.
			if (Input.GetMouseButtonDown (0) || (Input.touchCount == 1 && Input.GetTouch (0).phase == TouchPhase.Began)) {
				tapDown = true;
				if (Input.touchCount > 0) {
					usingMouse = false;
				}
			}
			if (!showingAd && tapDown && ((usingMouse && Input.GetMouseButtonUp (0)) || (!usingMouse && (Input.touchCount == 1 && Input.GetTouch (0).phase == TouchPhase.Ended)))) {
				// A tap skips the animation: the remaining balls are added at once, and zeroing
				// numBallsToAdd stops the bling steps below.
				GameManager.numBalls += numBallsToAdd;
				numBallsToAdd = 0;
				// If ads are off here or none has loaded, the scene changes at once; otherwise
				// OnAdClosed or OnAdFailedToShow changes it later.
				if (!ShowAdOnThisLevel || googleAdMobController == null || !canShowAd) {
					goToNextScene();
				}
				else googleAdMobController.ShowInterstitialAd();
			}

			// Each blingFreq seconds one ball lands: the lives counter rises, the flying sprite is
			// hidden and removed, and each bling plays 0.1 higher in pitch.
			if ((Time.time - successTime > blingFreq) && (numBallsToAdd > 0)) {
				successTime = Time.time;
				GameManager.numBalls++;
				numBallsToAdd--;
				newBalls[0].SetActive (false);
				newBalls.RemoveAt(0);
				audioSource.pitch += 0.1f;
				audioSource.volume = 0.5f;
				audioSource.PlayOneShot (blingSound, 1);
			}
			if ((numBallsToAdd > 0) && (Time.time > successTime)) {
				if (!newBalls[0].activeSelf) {
					newBalls[0].SetActive (true);
				}
				// Linear flight over one blingFreq: with blingFreq 0.2, at 0.1 s past successTime
				// the ball is halfway from centre to the target.
				Vector3 pos = newBallStartPoint + (newBallTargetPoint - newBallStartPoint) * ((Time.time - successTime) / blingFreq);
				newBalls[0].transform.position = pos;
			}
		}
		else if (GameManager.levelState == GameManager.LevelState.Failure) {
			if (!centerPanel.activeSelf) {
				StartCoroutine (GameManager.postStats (startTime, startLives, startCoins));
				// Only failure posts the score as well as the stats.
				StartCoroutine(GameManager.postScore());
				topRightPanel.SetActive (false);
				centerPanel.SetActive (true);
				centerText.GetComponent<TextMeshProUGUI>().text = "GAME OVER\x0B\x0B(TAP TO CONTINUE)";
				audioSource.PlayOneShot (loseSound, 1);
			}
			if (Input.GetMouseButtonDown (0) || (Input.touchCount == 1 && Input.GetTouch (0).phase == TouchPhase.Began)) {
				tapDown = true;
				if (Input.touchCount > 0) {
					usingMouse = false;
				}
			}
			if (tapDown && ((usingMouse && Input.GetMouseButtonUp (0)) || (!usingMouse && (Input.touchCount == 1 && Input.GetTouch (0).phase == TouchPhase.Ended)))) {
				GameManager.RestartGame();
			}
		}
		// Retries a deferred scene change every frame until GameManager.loading clears.
		if (pendingGoingToNextScene) {
			goToNextScene();
		}
	}

	/// <summary>
	/// Advances GameManager.CurrentGameplayScene and loads the next build scene, wrapping to 0
	/// after the last. While GameManager.loading is set, it only marks the change as pending and
	/// returns.
	/// </summary>
	public void goToNextScene() {
		if (alreadyWentToNextScene)
			return;
		pendingGoingToNextScene = true;
		if (GameManager.loading) {
			return;
		}
		alreadyWentToNextScene = true;
		pendingGoingToNextScene = false;
		GameManager.CurrentGameplayScene++;
		if (SceneManager.GetActiveScene ().buildIndex == SceneManager.sceneCountInBuildSettings - 1) {
			SceneManager.LoadScene (0);
		} else {
			SceneManager.LoadScene (SceneManager.GetActiveScene ().buildIndex + 1);
		}
	}

	void OnAdLoaded()
	{
		canShowAd = true;
	}

	/// <summary>
	/// A failed load drops the ad, so a later tap goes straight to the next scene.
	/// </summary>
	void OnAdFailedToLoad()
	{
		canShowAd = false;
		googleAdMobController.DestroyInterstitialAd ();
	}

	void OnAdOpening()
	{
		showingAd = true;
	}

	void OnAdFailedToShow()
	{
		canShowAd = false;
		showingAd = false;
		googleAdMobController.DestroyInterstitialAd ();
		goToNextScene ();
	}

	void OnAdClosed()
	{
		canShowAd = false;
		showingAd = false;
		googleAdMobController.DestroyInterstitialAd ();
		goToNextScene ();
	}

	void OnAdLeavingApplication()
	{

	}

	void OnApplicationQuit() {

	}

	private void OnApplicationPause(bool pause) {
	}

	void OnApplicationFocus (bool focus) {

	}
}
