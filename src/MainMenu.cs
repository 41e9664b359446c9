/*
 * Drives the title-screen UI. It shows a spinner while login or definitions are pending, shows the
 * play and returning-player buttons, and sends taps into a login flow. OnEnable subscribes
 * handlers to static events on GameManager, NetworkManager and FacebookHelper, and OnDisable
 * removes the same set. StartGame hides the buttons, shows the spinner and requests a login.
 * DidLogin then either saves the player id and hands off to GameManager, or restores the buttons
 * and fetches definitions if they are not loaded yet. The isNewGame flag decides both what the
 * play button does and the flag sent with the login request.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

    public GameObject spinner;
    public GameObject playButton;
    public GameObject returningButton;
    public Text playButtonLabel;
    public GameObject splashScreen;

    public GameObject socialDialog;

    /// <summary>
    /// Starts true, so an untouched menu treats the player as new; ShowNewGame, ShowSaveGame and
    /// LoadGameFacebook change it.
    /// </summary>
    public bool isNewGame = true;

    void OnEnable() {
        // Success and failure of the definition load end the same way, with the buttons visible
        // and the spinner hidden, so the player can continue or retry.
        GameManager.OnGameDefInit += ShowPlayButton;
        GameManager.OnGameDefInit += HideSpinner;
        GameManager.OnGameDefInitFail += ShowPlayButton;
        GameManager.OnGameDefInitFail += HideSpinner;
        NetworkManager.OnDidLogin += DidLogin;
        NetworkManager.OnLoginFailed += HandleOnLoginFailed;
        NetworkManager.OnLoadGameFailed += HandleGameLoadFail;
        FacebookHelper.OnFBLogin += FBDidLogin;
        FacebookHelper.OnFBLoginFail += FBLoginDidCancel;
    }
    /// <summary>
    /// Must mirror OnEnable handler for handler; a missed removal leaves a static event holding
    /// this component after it is disabled.
    /// </summary>
    void OnDisable() {
        GameManager.OnGameDefInit -= ShowPlayButton;
        GameManager.OnGameDefInit -= HideSpinner;
        GameManager.OnGameDefInitFail -= ShowPlayButton;
        GameManager.OnGameDefInitFail -= HideSpinner;
        NetworkManager.OnDidLogin -= DidLogin;
        NetworkManager.OnLoginFailed -= HandleOnLoginFailed;
        NetworkManager.OnLoadGameFailed -= HandleGameLoadFail;
        FacebookHelper.OnFBLogin -= FBDidLogin;
        FacebookHelper.OnFBLoginFail -= FBLoginDidCancel;
    }

    public void Start() {
        splashScreen.SetActive(true);
    }

    public void PlayMovie() {
        Debug.Log("Start movie");
        Handheld.PlayFullScreenMovie("TinySheepMovie.mp4", Color.black, FullScreenMovieControlMode.Hidden);
    }
    public void OnApplicationPause(bool paused) {
        if (!paused) {
            Debug.Log("Application did enter foreground");
        }
    }

    /// <summary>
    /// Always shows both entry buttons together; Reset reuses this.
    /// </summary>
    void ShowPlayButton() {
        playButton.gameObject.SetActive(true);
        returningButton.gameObject.SetActive(true);
    }
    public void ShowSpinner() {
        spinner.gameObject.SetActive(true);
    }
    public void HideSpinner() {
        spinner.gameObject.SetActive(false);
    }
    public void ShowNewGame() {
        playButtonLabel.text = "New Game";
        isNewGame = true;
    }
    public void ShowSaveGame() {
        playButtonLabel.text = "Play";
        isNewGame = false;
    }
    public void NewGameButtonTapped() {
        // For example, after ShowSaveGame sets isNewGame to false, a tap skips the prompt and logs
        // in with false.
        if (isNewGame) {
            ShowFBConnectPrompt();
        } else {
            StartGame();
        }
    }
    // Starts a new play through of the game
    public void StartNewGame() {
        PlayerInfo.Instance.NewPlayer();
        StartGame();
    }
    IEnumerator LoadGameFacebook() {
        Debug.Log("LoadGameFacebook");
        // Cleared first so a value left over from an earlier load cannot end the wait below at
        // once; the loop then polls once per frame.
        PlayerInfo.Instance.isInitialized = false;
        PlayerInfo.Instance.LoadPlayerInfoFromFacebook();
        while (!PlayerInfo.Instance.isInitialized)
            yield return null;

        // Only switches to new; a returning player keeps whatever isNewGame already held.
        if (PlayerInfo.Instance.isNewPlayer) {
            Debug.Log("LoadGameFacebook:isNewGame=true");
            isNewGame = true;
        }
        StartGame();
    }
    public void LoadGameGooglePlay() {
        Debug.Log("LoadGameGooglePlay");
        PlayerInfo.Instance.isInitialized = false;
        // On not-found this restores the spinner-free state with both buttons, so the player can
        // pick another route.
        PlayerInfo.Instance.LoadPlayerInfoFromGooglePlay((bool accountFound) => {
            if (accountFound) {
                StartGame();
            }
            else { //Let the player know that we could not find any saved data on google play
                GameManager.ShowCustomMessage("Cannot find any games tied to this Google Play account.", null, null);
                HideSpinner();
                returningButton.gameObject.SetActive(true);
                playButton.gameObject.SetActive(true);
            }
        });
    }

    public void StartGame() {
        // Show spinner
        playButton.gameObject.SetActive(false);
        returningButton.gameObject.SetActive(false);
        ShowSpinner();
        // Ask client for login
        NetworkManager.Instance.RequestLogin(isNewGame);
    }
    void DidLogin() {
        // Runs from NetworkManager.OnDidLogin; the game starts only once definitions are loaded.
        if (GameManager.Instance.gotDefinitions) {

            // The uid is written and flushed to PlayerPrefs before the hand-off to GameManager.
            PlayerPrefs.SetString("Sheep_PlayerID", PlayerInfo.Instance.uid);
            PlayerPrefs.Save();
            GameManager.Instance.StartGame();


        } else {
            // Still needs to get definitions
            Reset();
            NetworkManager.Instance.GetGameDefinitions();
            NetworkManager.Instance.GetProductDefinitions();
        }
    }
    public void Reset() {
        ShowPlayButton();
        HideSpinner();
    }

    public void ShowSplash() {
        Debug.Log("ShowSplash");
        splashScreen.SetActive(true);
    }
    public void HideSplash() {
        Debug.Log("HideSplash");
        splashScreen.SetActive(false);
    }
    #region Social
    public void ReturningButtonTapped() {
        socialDialog.SetActive(true);
    }
    public void FacebookButtonTapped() {
        
        // Dialog, buttons and spinner change before the async load, so only the callback decides
        // the next visible state.
        HideSocialDialog();
        returningButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);
        ShowSpinner();
        PlayerInfo.Instance.LoadPlayerFromFacebook((bool success) => {
            if (success) {
                StartGame();
            }
            else {
                GameManager.ShowCustomMessage("Cannot find any games tied to this Facebook account.", null, null);
                HideSpinner();
                returningButton.gameObject.SetActive(true);
                playButton.gameObject.SetActive(true);
            }
        });
    }
    public void GooglePlaybuttonTapped() {
        

        HideSocialDialog();
        returningButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);
        ShowSpinner();
        // A successful sign-in chains into LoadGameGooglePlay, which handles the no-save case
        // itself; a failed sign-in just restores the buttons without a message.
        GooglePlayHelper.Login((bool success) => {
            if (success) {
                LoadGameGooglePlay();
            }
            else {
                HideSpinner();
                returningButton.gameObject.SetActive(true);
                playButton.gameObject.SetActive(true);
            }
        });
    }
    public void FBDidLogin() {
        Debug.Log("Facebook logged in: " + FacebookHelper.fbID);
    }
    /// <summary>
    /// Subscribed to OnFBLoginFail, so this restore runs for every event raised there, not only for
    /// a cancel.
    /// </summary>
    public void FBLoginDidCancel() {
        Debug.Log("Facebook log in cancelled");
        HideSpinner();
        returningButton.gameObject.SetActive(true);
        playButton.gameObject.SetActive(true);
    }
    public void HideSocialDialog() {
        socialDialog.SetActive(false);
    }
    #endregion
    #region login failed code
    void HandleOnLoginFailed() {
        Reset();
        // Buttons come back before the connectivity check, so the menu is usable whatever that
        // check reports.
        NetworkManager.Instance.CheckForInternetConnection();
    }
    void HandleGameLoadFail() {
        Reset();
        HideSpinner();
        // Falls back to the new-game state: the label reads "New Game" and the next tap goes
        // through the Facebook prompt.
        ShowNewGame();
    }
    #endregion

    /// <summary>
    /// Both answers end in StartNewGame, so declining or a failed Facebook login still creates a
    /// new player; only a successful login attaches the fbID first.
    /// </summary>
    public void ShowFBConnectPrompt() {
        GameManager.ShowCustomMessage("Connect with Facebook to sync your progress and receive gifts from friends!",
        () => { // Connect over fb
            FacebookHelper.Login((bool success) => {
                if (success) {
                    Debug.Log("FB Logged in: " + FacebookHelper.fbID);
                    PlayerInfo.Instance.fbID = FacebookHelper.fbID; // Set global fbID before creating account
                }
                // continue with login process
                StartNewGame();
            });
        },
        () => { // Did not want to connect, continue with login
            StartNewGame();
        }
        );

    }
}
