/*
 * Drives the game-list menu: it wires every menu button in Start, loads the player's online games
 * from the server, and lays them out in two scrollable groups, one for games awaiting this
 * player's move and one for the rest. GetGames runs requests one at a time, chaining GetUsername
 * and UpdateGameState, which hand back results through the shared fields opponentUsername and
 * game. Each result is read right after the yield that fills it. Small window toggles, a paged
 * rules viewer and fading notices complete the menu, and sound, zoom and local-game flags persist
 * through PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Menu controller whose games are children of yourTurnGames and theirTurnGames. ShowGames and
/// Scroll both assume that non-game children occupy the first two slots of yourTurnGames and the
/// first slot of theirTurnGames, so these offsets must stay in step.
/// </summary>
public class DisplayBar : MonoBehaviour {
    /// <summary>
    /// Camera target that ReturnToMenu pans back to when leaving a game.
    /// </summary>
    public static readonly Vector3 initialCamPos = new Vector3(-13.7f, 0, -20);
    public static readonly Vector3 fullZoomCamPos = new Vector3(-6.85f, 0, -45);
    /// <summary>
    /// Vertical spacing in world units between stacked game entries. Row positions in ShowGames and
    /// the scroll limits in Scroll are multiples of this value.
    /// </summary>
    private static readonly float gameButtonHeight = 3.5f;
    /// <summary>
    /// Extra gap separating the their-turn group from the your-turn group.
    /// </summary>
    private static readonly float padding = 2.3f;
    private static readonly float camPanDuration = 1;
    private static readonly float camPanSpeed = 4;
    /// <summary>
    /// Scrolling only happens once the total number of listed games reaches this count.
    /// </summary>
    private static readonly int gamesShown = 5;
    private static readonly float scrollSpeed = 0.25f;
    private static readonly string createGameURL = "http://game-server.example/php/create_game.php";
    private static readonly string getGamesURL = "http://game-server.example/php/get_games.php";
    private static readonly string getUsernameURL = "http://game-server.example/php/get_username.php";
    private static readonly string gameURL = "http://game-server.example/php/get_turn.php";
    private static readonly string statsURL = "http://game-server.example/php/get_stats.php";
    /// <summary>
    /// Eight rule pages that the arrow buttons step through, one entry at a time.
    /// </summary>
    private static readonly string[] rulesTextArray = new string[] { "The objective of the game is to be the first player to get five pieces in a row.",
                                                                     "Players take turns placing two pieces on the board.",
                                                                     "The first piece is a grey piece, which counts for both players.",
                                                                     "The second piece is their color piece, which can be played on an empty square or" +
                                                                     " to replace a grey piece on the board.",
                                                                     "These two pieces cannot be placed in the same row, column, or diagonal.",
                                                                     "Black goes first, but white starts with a piece in the center.",
                                                                     "If the board is filled and no player has five in a row, the game is a draw."};
    public Board board;
    public Text usernameText;
    public Text rulesText;
    public InputField opponentField;
    public GameObject fadingTextPrefab;
    public GameObject rulesWindow;
    public GameObject createGameWindow;
    public GameObject profileWindow;
    public GameObject removeAdsWindow;
    public GameObject gameDisplayPrefab;
    public GameObject loadingOverlay;
    public GameObject localGame;
    public Button createGameButton;
    public Button createLocalGameButton;
    public Button toggleCreateGameButton;
    public Button closeCreateGameButton;
    public Button closeProfileButton;
    public Button closeRemoveAdsButton;
    public Button toggleRemoveAdsButton;
    public Button rulesButton;
    public Button soundButton;
    public Button zoomButton;
    public Button profileButton;
    public Button logoutButton;
    public Button backButton;
    public Button closeRulesButton;
    public Button leftArrowButton;
    public Button rightArrowButton;
    public Button refreshButton;
    public Transform yourTurnGames;
    public Transform theirTurnGames;
    private bool mute;
    private bool zoom;
    private bool rules;
    private bool createGame;
    private string opponentUsername;
    private CameraController camController;
    /// <summary>
    /// Current rules page. GetGames also resets it to 0.
    /// </summary>
    private int index;
    private int opponentID;
    private int wins, losses, draws;
    /// <summary>
    /// Replaced by UpdateGameState on every call, so each GameInfo built in GetGames keeps its own
    /// instance.
    /// </summary>
    private Game game = new Game();

    // Start is called before the first frame update
    void Start() {
        camController = Camera.main.GetComponent<CameraController>();
        usernameText.text = PlayerPrefs.GetString("username");
        opponentField.onEndEdit.AddListener(OnEndEditField);
        createGameButton.onClick.AddListener(OnCreateGamePressed);
        createLocalGameButton.onClick.AddListener(OnCreateLocalGamePressed);
        toggleCreateGameButton.onClick.AddListener(ToggleCreateGame);
        closeCreateGameButton.onClick.AddListener(ToggleCreateGame);
        rulesButton.onClick.AddListener(ToggleRules);
        closeRulesButton.onClick.AddListener(ToggleRules);
        soundButton.onClick.AddListener(ToggleSound);
        zoomButton.onClick.AddListener(ToggleZoom);
        profileButton.onClick.AddListener(ToggleProfile);
        closeRemoveAdsButton.onClick.AddListener(ToggleRemoveAds);
        toggleRemoveAdsButton.onClick.AddListener(ToggleRemoveAds);
        logoutButton.onClick.AddListener(OnLogoutPressed);
        closeProfileButton.onClick.AddListener(ToggleProfile);
        backButton.onClick.AddListener(OnBackPressed);
        leftArrowButton.onClick.AddListener(OnLeftArrowPressed);
        rightArrowButton.onClick.AddListener(OnRightArrowPressed);
        refreshButton.onClick.AddListener(OnRefreshPressed);
        // Initialize booleans
        mute = PlayerPrefs.GetInt("sound", 0) == 0;
        zoom = PlayerPrefs.GetInt("zoom", 1) == 1;
        // Set GUI appropriately
        soundButton.transform.GetChild(0).gameObject.SetActive(mute);
        soundButton.GetComponent<Image>().color = mute ? Color.red : Color.green;
        zoomButton.transform.GetChild(0).gameObject.SetActive(!zoom);
        zoomButton.GetComponent<Image>().color = zoom ? Color.green : Color.red;
        rulesWindow.SetActive(rules);
        createGameWindow.SetActive(createGame);
        createGameButton.interactable = false;
        // Places the their-turn group just below an empty your-turn group.
        theirTurnGames.transform.position = new Vector3(theirTurnGames.transform.position.x, -padding, theirTurnGames.transform.position.z);
        // The bar itself starts hidden until something else activates it.
        gameObject.SetActive(false);
        profileWindow.SetActive(false);
        removeAdsWindow.SetActive(false);
        backButton.gameObject.SetActive(false);
        loadingOverlay.SetActive(false);
        localGame.SetActive(false);
        // The remove-ads button is hidden once the "ads" flag is anything other than 1.
        if (PlayerPrefs.GetInt("ads", 1) != 1) {
            toggleRemoveAdsButton.gameObject.SetActive(false);
        }
        if (PlayerPrefs.GetInt("local", 0) == 1) {
            createLocalGameButton.interactable = false; // Don't allow more than 1 local game at a time
        }
    }

    /// <summary>
    /// UI stuff
    /// </summary>
    private void OnLogoutPressed() {
        // Throw away the credentials -> click a few buttons again to login; not a big problem
        PlayerPrefs.DeleteKey("username");
        PlayerPrefs.DeleteKey("password");
        PlayerPrefs.DeleteKey("id");
        SceneManager.LoadScene("Main");
    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Posts the game id and rebuilds the game field from the server's reply. Callers must read the
    /// game field right after yielding on this call, because the next call replaces it.
    /// </summary>
    public IEnumerator UpdateGameState(int gameid) {
        WWWForm form = new WWWForm();
        form.AddField("gameid_post", gameid);
        WWW www = new WWW(gameURL, form);
        yield return new WaitUntil(() => www.isDone);
        // A fresh instance is needed so that games already assigned to GameInfo objects are not
        // overwritten.
        game = new Game(); // Clears the old game
        game.UpdateBoard(www.text);
    }
    /// <summary>
    /// Rebuilds the game list. With flipped false, it shows the loading overlay and lays out the
    /// entries through ShowGames. With flipped true, the entries are rotated 180 degrees about Y,
    /// left inactive and not laid out.
    /// </summary>
    public IEnumerator GetGames(bool flipped) {
        loadingOverlay.SetActive(!flipped);
        // Remove any current objects
        foreach (Transform child in yourTurnGames) {
            if (child.GetComponent<GameInfo>()) {
                Destroy(child.gameObject);
            }
        }
        index = 0;
        foreach (Transform child in theirTurnGames) {
            if (child.GetComponent<GameInfo>()) {
                Destroy(child.gameObject);
            }
        }
        // Get games for the user
        WWWForm form = new WWWForm();
        form.AddField("playerid_post", PlayerPrefs.GetInt("id"));
        WWW www = new WWW(getGamesURL, form);
        yield return new WaitUntil(() => www.isDone);
        // Each non-empty reply line is expected as "gameid;blackplayerid;whiteplayerid". Fields
        // that fail to parse become 0.
        foreach (string line in www.text.Split('\n')) {
            // Display each one
            if (line != string.Empty) {
                GameObject gameObj = Instantiate(gameDisplayPrefab);
                gameObj.SetActive(false);
                // Get the data associated with that game
                string[] values = line.Split(';');
                int gameid; int.TryParse(values[0], out gameid);
                int blackplayerid; int.TryParse(values[1], out blackplayerid);
                int whiteplayerid; int.TryParse(values[2], out whiteplayerid);
                // The opponent is whichever id is not this player's. The username arrives through
                // the opponentUsername field once this yield completes.
                yield return StartCoroutine(GetUsername(blackplayerid == PlayerPrefs.GetInt("id") ? whiteplayerid : blackplayerid));
                GameInfo gameInfo = gameObj.AddComponent<GameInfo>();
                gameInfo.gameid = gameid;
                gameInfo.blackplayerid = blackplayerid;
                gameInfo.whiteplayerid = whiteplayerid;
                gameInfo.oppUsername = opponentUsername;
                yield return StartCoroutine(UpdateGameState(gameid));
                gameInfo.game = this.game;
                // Child 1 of the prefab is the colored piece, child 2 the opponent name and child
                // 3 the turn label. All three are colored by this player's side.
                TextMesh opponentText = gameObj.transform.GetChild(2).GetComponent<TextMesh>();
                TextMesh turn = gameObj.transform.GetChild(3).GetComponent<TextMesh>();
                opponentText.text = opponentUsername;
                turn.text = this.game.GameOver() ? "See who won!" : "Turn " + (this.game.GetTurnCount() + 1);
                turn.color = blackplayerid == PlayerPrefs.GetInt("id") ? Color.black : Color.white;
                opponentText.color = blackplayerid == PlayerPrefs.GetInt("id") ? Color.black : Color.white;
                gameObj.transform.GetChild(1).GetComponent<Renderer>().material =
                    blackplayerid == PlayerPrefs.GetInt("id") ? board.blackMat : board.whiteMat;
                // Goes into the your-turn group only when the side to move is this player's color,
                // for example when the player is white and TurnPlayer is Game.WHITE.
                gameObj.transform.parent = ((blackplayerid == PlayerPrefs.GetInt("id") && this.game.TurnPlayer == Game.BLACK) ||
                                           (whiteplayerid == PlayerPrefs.GetInt("id") && this.game.TurnPlayer == Game.WHITE)) ?
                    yourTurnGames : theirTurnGames;
                if (flipped) {
                    gameObj.transform.Rotate(new Vector3(0, -180, 0));
                }
                // Finished games stay listed only in the your-turn group, where the label reads
                // "See who won!".
                if (this.game.GameOver() && gameObj.transform.parent == theirTurnGames) { // Game is over - don't show it
                    Destroy(gameObj);
                }
            }
        }
        if (!flipped) {
            ShowGames();
        }
        loadingOverlay.SetActive(false);
    }
    /// <summary>
    /// Stacks games by child position. In the your-turn group, y = -3.5 × (position - 2 + local),
    /// so with no local game the child at position 2 sits at 0 and the one at position 3 at -3.5. A
    /// saved local game shifts every row down by one.
    /// </summary>
    public void ShowGames() {
        int index = 0;
        foreach (Transform game in yourTurnGames) {
            if (game.GetComponent<GameInfo>()) {
                game.transform.localPosition = new Vector3(0, -gameButtonHeight * (index - 2 + PlayerPrefs.GetInt("local")), yourTurnGames.transform.localPosition.z);
                game.gameObject.SetActive(true);
            }
            index++;
        }
        // Shows the local-game entry with its turn number, parsed from the saved "localgamestate"
        // string.
        if (PlayerPrefs.GetInt("local") == 1) {
            localGame.SetActive(true);
            TextMesh turn = localGame.transform.GetChild(3).GetComponent<TextMesh>();
            Game game = new Game();
            game.UpdateBoard(PlayerPrefs.GetString("localgamestate"));
            turn.text = "Turn " + (game.GetTurnCount() + 1);
        } else if (PlayerPrefs.GetInt("local") == 0) {
            localGame.SetActive(false);
        }
        // Places the their-turn group below the your-turn group, using the your-turn child count
        // left in index. For example, 4 children and no local game give -3.5 × 2 - 2.3 = -9.3.
        theirTurnGames.transform.position = new Vector3(theirTurnGames.transform.position.x, -gameButtonHeight * (index - 2 + PlayerPrefs.GetInt("local")) - padding, theirTurnGames.transform.position.z);
        int index2 = 0;
        foreach (Transform game in theirTurnGames) {
            if (game.GetComponent<GameInfo>()) {
                // In the their-turn group, the child at position 1 sits at local y 0, because
                // position 0 is not a game.
                game.transform.localPosition = new Vector3(0, -gameButtonHeight * (index2 - 1), theirTurnGames.transform.localPosition.z);
                game.gameObject.SetActive(true);
            }
            index2++;
        }
    }
    /// <summary>
    /// Stores the reply text verbatim in opponentUsername for the caller to read after yielding.
    /// </summary>
    public IEnumerator GetUsername(int id) {
        WWWForm form = new WWWForm();
        form.AddField("id_post", id);
        WWW www = new WWW(getUsernameURL, form);
        yield return new WaitUntil(() => www.isDone);
        opponentUsername = www.text;
    }
    /// <summary>
    /// Expects a reply of the form "wins;losses;draws" with at least three fields. A field that
    /// fails to parse becomes 0.
    /// </summary>
    public IEnumerator GetStats(int id) {
        WWWForm form = new WWWForm();
        form.AddField("id_post", id);
        WWW www = new WWW(statsURL, form);
        yield return new WaitUntil(() => www.isDone);
        string[] stats = www.text.Split(';');
        int.TryParse(stats[0], out wins);
        int.TryParse(stats[1], out losses);
        int.TryParse(stats[2], out draws);
    }
    /// <summary>
    /// Called when the opponent field is submitted. Creating a game is enabled only if the reply
    /// parses as an id and the name differs from the player's own.
    /// </summary>
    public IEnumerator CheckUsername(string username) {
        WWWForm form = new WWWForm();
        form.AddField("username_post", username);
        WWW www = new WWW(Login.checkURL, form);
        yield return new WaitUntil(() => www.isDone);
        if (int.TryParse(www.text, out int id) && username != PlayerPrefs.GetString("username")) {
            createGameButton.interactable = true;
            // Kept until the next successful check and used by OnCreateGamePressed.
            opponentID = id;
        } else {
            createGameButton.interactable = false;
        }
    }
    /// <summary>
    /// Posts the two player ids, then reloads the list so that the new game appears.
    /// </summary>
    public IEnumerator CreateGame(int blackplayerid, int whiteplayerid) {
        WWWForm form = new WWWForm();
        form.AddField("blackplayerid_post", blackplayerid);
        form.AddField("whiteplayerid_post", whiteplayerid);
        WWW www = new WWW(createGameURL, form);
        yield return new WaitUntil(() => www.isDone);
        StartCoroutine(GetGames(false));
    }
    /// <summary>
    /// Acts only while the create-game toggle is visible, i.e. on the menu, and only once the games
    /// reach gamesShown. Both groups move together and are then clamped.
    /// </summary>
    public void Scroll(float deltaYPos) {
        if (toggleCreateGameButton.gameObject.activeSelf) {
            // Counts games by subtracting the same fixed children that ShowGames skips, adding
            // back one when a local game is listed.
            int yourTurnGamesCount = yourTurnGames.childCount - 2 + PlayerPrefs.GetInt("local");
            int theirTurnGamesCount = theirTurnGames.childCount - 1;
            if (yourTurnGamesCount + theirTurnGamesCount >= gamesShown) {
                yourTurnGames.Translate(Vector3.up * deltaYPos * scrollSpeed);
                theirTurnGames.Translate(Vector3.up * deltaYPos * scrollSpeed);
                // Your-turn y is clamped to [0, 3.5 × (total - 5)], so 4 + 3 games allow scrolling
                // up to 7.
                yourTurnGames.position = new Vector3(yourTurnGames.position.x, Mathf.Max(0, yourTurnGames.position.y), yourTurnGames.position.z);
                yourTurnGames.position = new Vector3(yourTurnGames.position.x, Mathf.Min(gameButtonHeight *
                    (yourTurnGamesCount + theirTurnGamesCount - gamesShown), yourTurnGames.position.y), yourTurnGames.position.z);
                // Their-turn y is clamped between -3.5 × yourCount - 2.3 and 3.5 × (theirCount -
                // 5) - 2.3, for example -16.3 and -9.3 for 4 and 3 games. The Min applied second
                // wins if these bounds cross.
                theirTurnGames.position = new Vector3(theirTurnGames.position.x, Mathf.Max(-gameButtonHeight * yourTurnGamesCount - padding,
                    theirTurnGames.position.y), theirTurnGames.position.z);
                theirTurnGames.position = new Vector3(theirTurnGames.position.x, Mathf.Min(gameButtonHeight * (theirTurnGamesCount - gamesShown)
                    - padding, theirTurnGames.position.y), theirTurnGames.position.z);
            }
        }
    }
    private void OnCreateGamePressed() {
        // The player creating the game is always sent as black.
        StartCoroutine(CreateGame(PlayerPrefs.GetInt("id"), opponentID));
        ToggleCreateGame();
    }
    private void OnCreateLocalGamePressed() {
        // Saves a fresh board for the local game and flags it so that Start and ShowGames show it.
        PlayerPrefs.SetInt("local", 1);
        Game game = new Game();
        PlayerPrefs.SetString("localgamestate", game.ToString());
        createLocalGameButton.interactable = false;
        StartCoroutine(GetGames(false));
        ToggleCreateGame();
    }
    private void OnEndEditField(string s) {
        StartCoroutine(CheckUsername(s));
    }
    public void ToggleCreateGame() {
        createGame = !createGame;
        createGameWindow.SetActive(createGame);
    }
    private void ToggleRemoveAds() {
        removeAdsWindow.SetActive(!removeAdsWindow.activeSelf);
    }
    private void OnRefreshPressed() {
        StartCoroutine(GetGames(false));
    }
    public void OnBackPressed() {
        StartCoroutine(ReturnToMenu());
    }
    /// <summary>
    /// Hides the in-game controls and resets both groups to their top positions. It then waits for
    /// the camera pan to finish before reloading the games and restoring the menu buttons.
    /// </summary>
    public IEnumerator ReturnToMenu() {
        backButton.gameObject.SetActive(false);
        board.chatWindow.SetActive(false);
        board.resignWindow.SetActive(false);
        // Move the yourturn and theirturn games back
        yourTurnGames.position = new Vector3(yourTurnGames.position.x, 0, yourTurnGames.position.z);
        theirTurnGames.position = new Vector3(theirTurnGames.position.x, -gameButtonHeight * yourTurnGames.childCount, theirTurnGames.position.z);
        yield return StartCoroutine(camController.PanCamera(initialCamPos, camPanDuration, camPanSpeed));
        yield return StartCoroutine(GetGames(false));
        toggleCreateGameButton.gameObject.SetActive(true);
        refreshButton.gameObject.SetActive(true);
    }
    private void ToggleProfile() {
        // Stats are fetched only when the window is being opened. The window appears at once and
        // its text is filled once the request finishes.
        if (!profileWindow.activeSelf) {
            StartCoroutine(UpdateProfile());
        }
        profileWindow.SetActive(!profileWindow.activeSelf);
    }
    private IEnumerator UpdateProfile() {
        yield return StartCoroutine(GetStats(PlayerPrefs.GetInt("id")));
        profileWindow.transform.GetChild(0).GetComponent<Text>().text =
            "Wins: " + wins + "\nLosses: " + losses + "\nDraws: " + draws;
    }
    private void ToggleSound() {
        mute = !mute;
        soundButton.transform.GetChild(0).gameObject.SetActive(mute);
        soundButton.GetComponent<Image>().color = mute ? Color.red : Color.green;
        // Applies the setting to every AudioSource that exists at this moment, then saves "sound"
        // as 0 when muted and 1 otherwise.
        AudioSource[] sources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource source in sources) {
            source.mute = mute;
        }
        PlayerPrefs.SetInt("sound", mute ? 0 : 1);
        StartCoroutine(SpawnText("Sound: " + (mute ? "Off" : "On"), 1f, 1f));
    }
    private void ToggleZoom() {
        zoom = !zoom;
        zoomButton.transform.GetChild(0).gameObject.SetActive(!zoom);
        zoomButton.GetComponent<Image>().color = zoom ? Color.green : Color.red;
        PlayerPrefs.SetInt("zoom", zoom ? 1 : 0);
        StartCoroutine(SpawnText("Zoom: " + (zoom ? "On" : "Off"), 1f, 1f));
    }
    private void ToggleRules() {
        // Toggle text starting with arrows unclickable
        rules = !rules;
        rulesWindow.SetActive(rules);
        index = 0;
        rulesText.text = rulesTextArray[index];
        leftArrowButton.gameObject.SetActive(false);
        rightArrowButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// Relies on the left arrow being hidden at page 0, since that is what keeps index from going
    /// below zero.
    /// </summary>
    private void OnLeftArrowPressed() {
        index--;
        rulesText.text = rulesTextArray[index];
        if (index == 0) {
            leftArrowButton.gameObject.SetActive(false);
        }
        rightArrowButton.gameObject.SetActive(true);
    }
    private void OnRightArrowPressed() {
        index++;
        rulesText.text = rulesTextArray[index];
        // The right arrow hides at the last page, index 7, which keeps index within the array.
        if (index == rulesTextArray.Length - 1) {
            rightArrowButton.gameObject.SetActive(false);
        }
        leftArrowButton.gameObject.SetActive(true);
    }
    /// <summary>
    /// Creates the notice under this object's parent and keeps it fully visible for duration
    /// seconds. It then fades the text to transparent over fadeDuration and destroys it once the
    /// fade ends.
    /// </summary>
    public IEnumerator SpawnText(string message, float duration, float fadeDuration) {
        GameObject fadingText = Instantiate(fadingTextPrefab, transform.parent);
        fadingText.GetComponent<Text>().text = message;
        yield return new WaitForSeconds(duration);
        fadingText.GetComponent<Text>().CrossFadeAlpha(0, fadeDuration, false);
        yield return new WaitForSeconds(fadeDuration);
        Destroy(fadingText);
    }
}
