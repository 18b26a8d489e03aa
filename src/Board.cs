/*
 * Runs the game screen for a two-step board game: it turns single-finger touches into camera pans,
 * button presses and moves, draws squares and pieces from the current Game, and keeps a chat
 * window and a resign dialog. A move is built from two taps, a grey piece and then a piece of the
 * player's colour, both shown as previews until Send commits them to CurrentGame or Clear throws
 * them away. Online games (GameID other than -1) post moves, chat and results as form data and
 * wait for each request to finish, while the local game keeps its state string in PlayerPrefs.
 * Several coroutines share the flags firstMove, moveLocked and canInteractWithBoard, which decide
 * which taps Update accepts at any moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Text;

/// <summary>
/// The board object's children are the squares, made in row-major order by CreateBoard, so child
/// index row * NUM_COLS + col finds a square; pieces go under a separate root object.
/// </summary>
public class Board : MonoBehaviour
{
    public Sprite theirChatSprite;
    public GameObject blackTurnPrefab;
    public GameObject whiteTurnPrefab;
    public GameObject messagePrefab;
    /// <summary>
    /// Read in Start from the chat content object and used in GetMessages to right-align the
    /// player's own messages inside the padding.
    /// </summary>
    private VerticalLayoutGroup verticalLayoutGroup;

    public GameObject pivot;
    public GameObject lowerHinges;
    public Transform content;
    public DisplayBar displayBar;
    public TextMesh usernameText;

    public Material darkMat;
    public Material lightMat;
    public Material whiteMat;
    public Material blackMat;
    public Material greyMat;
    public Material disabledMat;
    public Material textMat;
    public Material buttonMat;
    public GameObject piecePrefab;

    public GameObject sendModel;
    public GameObject clearModel;
    public GameObject rematchModel;
    public GameObject turnModel;
    public GameObject localGameTurnModel;
    public GameObject winModel;
    public GameObject drawModel;

    public AudioSource turnSound;
    public AudioSource dingSound;
    public AudioSource pieceSound;
    public AudioSource winSound;
    public AudioSource loseSound;

    public Button sendChatButton;
    public Button closeChatButton;
    public InputField chatField;
    public ScrollRect chatScroll;
    public GameObject chatWindow;

    public GameObject resignWindow;
    public Button yesResignButton;
    public Button noResignButton;

    /// <summary>
    /// Replaced when a game is opened or a rematch starts; every highlight, move check and redraw
    /// reads this instance.
    /// </summary>
    public Game CurrentGame { get; private set; }
    /// <summary>
    /// -1 marks the local game, which skips all server calls and lets either colour move from this
    /// device.
    /// </summary>
    public int GameID { get; private set; }
    public int BlackPlayerID { get; private set; }
    public int WhitePlayerID { get; private set; }

    private Transform pieces;
    /// <summary>
    /// Set after the second tap of a move so no further board taps are taken until Send or Clear
    /// resets it.
    /// </summary>
    private bool moveLocked;
    /// <summary>
    /// Square of the grey piece picked by the first tap; colorMove holds the second tap's square.
    /// </summary>
    private Square greyMove;
    private Square colorMove;

    private AudioSource source;

    private CameraController camController;
    /// <summary>
    /// Screen positions where the current touch began and was last seen; a tap counts only if they
    /// stay under touchDistanceThreshhold apart, so drags don't place pieces.
    /// </summary>
    private Vector2 initialPos;
    private Vector2 finalPos;

    /// <summary>
    /// True while waiting for the grey (first) tap of a move, false while waiting for the coloured
    /// tap.
    /// </summary>
    private bool firstMove = true;
    /// <summary>
    /// Cleared while the chat or resign window is open, so taps meant for the window don't reach
    /// the board or the 3D buttons.
    /// </summary>
    private bool canInteractWithBoard = true;

    private static readonly float toggleButtonDuration = 0.5f;
    private static readonly float camZoomDuration = 0.5f;
    private static readonly float camZoomSpeed = 9.0f;
    /// <summary>
    /// A 3D button is pressable only when its parent's z is exactly this value, which ToggleButton
    /// sets at the end of a show animation.
    /// </summary>
    private static readonly float buttonActiveZPos = -0.3f;
    private static readonly float touchDistanceThreshhold = 1.0f;
    private static readonly Vector3 gameCamPos = new Vector3(0, 0, -20);
    /// <summary>
    /// Server endpoints; each request below is awaited by polling isDone, and only GetMessages
    /// reads the response body.
    /// </summary>
    private static readonly string moveURL = "http://server.example/quint_php/send_move.php";
    private static readonly string sendMessageURL = "http://server.example/quint_php/send_message.php";
    private static readonly string getMessagesURL = "http://server.example/quint_php/get_messages.php";
    private static readonly string endURL = "http://server.example/quint_php/end_game.php";

    // Use this for initialization
    void Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        camController = Camera.main.GetComponent<CameraController>();
        source = GetComponent<AudioSource>();
        CurrentGame = new Game();
        winModel.SetActive(false);
        drawModel.SetActive(false);
        StartCoroutine(ToggleButton(sendModel, toggleButtonDuration, false));
        StartCoroutine(ToggleButton(clearModel, toggleButtonDuration, false));
        // CreateBoard must run before UpdateBoard, because it creates the pieces root that
        // UpdateBoard iterates.
        CreateBoard();
        UpdateBoard();
        // Hides the face of the rematch button that FlipButton shows once a game is over.
        rematchModel.transform.GetChild(0).gameObject.SetActive(false);
        sendChatButton.onClick.AddListener(OnSendChatPressed);
        closeChatButton.onClick.AddListener(OnCloseChatPressed);
        yesResignButton.onClick.AddListener(OnConfirmResign);
        noResignButton.onClick.AddListener(ToggleResignWindow);
        resignWindow.SetActive(false);
        usernameText.gameObject.SetActive(false);
        verticalLayoutGroup = content.GetComponent<VerticalLayoutGroup>();
        chatWindow.SetActive(false);
    }

    /// <summary>
    /// Only handles exactly one touch; with two or more fingers nothing here runs.
    /// </summary>
    void Update()
    {
        if (Input.touchCount == 1)
        {
            Touch t = Input.GetTouch(0);
            Ray ray = Camera.main.ScreenPointToRay(t.position);
            if (t.phase == TouchPhase.Began)
            {
                initialPos = t.position;
                finalPos = t.position;
            }
            // Stationary frames go through the same path with a zero delta, so only real movement
            // pans the camera and scrolls the display bar.
            if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary)
            {
                finalPos = t.position;
                camController.Pan(t.deltaPosition);
                displayBar.Scroll(t.deltaPosition.y);
            }
            if (t.phase == TouchPhase.Ended)
            {
                // A double tap only zooms out and never counts as a board or button tap.
                if (t.tapCount == 2)
                {
                    StartCoroutine(camController.ZoomOut(camZoomDuration, camZoomSpeed));
                }
                else if (t.tapCount == 1 && Physics.Raycast(ray, out RaycastHit hit))
                {
                    // A board tap needs a running game, a touch that barely moved, and either the
                    // local game or the player's own turn, and no open chat or resign window.
                    if (hit.collider.CompareTag("Board") && (!CurrentGame.GameOver()) && Vector3.Distance(initialPos, finalPos) < touchDistanceThreshhold
                        && (IsTurnPlayer() || GameID == -1) && canInteractWithBoard)
                    {
                        Square s = hit.collider.GetComponent<Square>();
                        // First tap: only an empty square can take the grey preview; illegal
                        // targets are painted red first, then the grey square green over them.
                        if (firstMove && CurrentGame.IsEmptySpace(s.Row, s.Column))
                        {
                            firstMove = false;
                            greyMove = s;
                            ShowIllegalMoves(s);
                            HighlightSquare(s.Row, s.Column, Color.green);
                            if (!pieceSound.isPlaying)
                                pieceSound.Play();
                            StartCoroutine(ToggleButton(clearModel, toggleButtonDuration, true));
                            // Preview pieces sit at z -0.6, slightly in front of committed pieces
                            // at -0.57, and are removed by the next UpdateBoard.
                            SpawnPiece(s.Row, s.Column, Game.GREY, -0.6f, true);
                            StartCoroutine(camController.ZoomIn(1.0f, s.Row, s.Column, 5.0f));
                        }
                        else if (!firstMove && (!camController.Zooming && !moveLocked && CurrentGame.IsValidMove(greyMove.Row, greyMove.Column, s.Row, s.Column))
                            && (CurrentGame.IsEmptySpace(s.Row, s.Column) || CurrentGame.IsGreySpace(s.Row, s.Column)))
                        {
                            moveLocked = true;
                            ClearHighlightedMoves();
                            colorMove = s;
                            if (!pieceSound.isPlaying)
                                pieceSound.Play();
                            HighlightSquare(colorMove.Row, colorMove.Column, Color.green);
                            HighlightSquare(greyMove.Row, greyMove.Column, Color.green);
                            SpawnPiece(s.Row, s.Column, CurrentGame.TurnPlayer, -0.6f, true);
                            StartCoroutine(camController.ZoomOut(camZoomDuration, camZoomSpeed));
                            StartCoroutine(ToggleButton(sendModel, toggleButtonDuration, true));
                        }
                    }
                    else if (hit.collider.CompareTag("SendButton")
                        && hit.collider.transform.parent.localPosition.z == buttonActiveZPos)
                    {
                        OnSendPressed();
                    }
                    else if (hit.collider.CompareTag("ClearButton")
                        && hit.collider.transform.parent.localPosition.z == buttonActiveZPos)
                    {
                        OnClearPressed();
                    }
                    else if ((hit.collider.CompareTag("RematchButton"))
                        && hit.collider.transform.parent.localPosition.z == buttonActiveZPos
                        && CurrentGame.GameOver())
                    {
                        StartNewGame();
                    }
                    else if ((hit.collider.CompareTag("ChatButton"))
                        && hit.collider.transform.parent.localPosition.z == buttonActiveZPos)
                    {
                        StartCoroutine(OnChatPressed());
                    }
                    else if ((hit.collider.CompareTag("ResignButton"))
                        && hit.collider.transform.parent.localPosition.z == buttonActiveZPos
                        && IsTurnPlayer())
                    {
                        ToggleResignWindow();
                    }
                    else if (hit.collider.CompareTag("GameButton") && Vector3.Distance(initialPos, finalPos) < touchDistanceThreshhold
                        && !displayBar.createGameWindow.activeSelf && !displayBar.loadingOverlay.activeSelf)
                    {
                        OnGameButtonPressed(hit);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pans out, waits for the game list to load, then turns the pivot half a turn over duration
    /// seconds before panning back and listing the games.
    /// </summary>
    public IEnumerator PlayIntro(float duration)
    {
        yield return StartCoroutine(camController.PanCamera(DisplayBar.fullZoomCamPos, 2.0f, 2.0f));
        displayBar.gameObject.SetActive(true);

        yield return StartCoroutine(displayBar.GetGames(true));
        float timer = 0;
        if (!turnSound.isPlaying)
            turnSound.Play();
        foreach (Transform t in lowerHinges.transform)
        {
            // Places every lower hinge at fixed x and z before the pivot turns, keeping each one's
            // y.
            t.position = new Vector3(-6.73f, t.position.y, -0.35f);
        }
        while (timer < duration)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
            // Each frame adds deltaTime * 180 / duration degrees, so the frames add up to about
            // 180; the snap afterwards removes any overshoot from the last frame.
            pivot.transform.Rotate(new Vector3(0, Time.deltaTime * 180 / duration, 0));
        }
        pivot.transform.eulerAngles = Vector3.zero;
        yield return StartCoroutine(camController.PanCamera(DisplayBar.initialCamPos, 2.0f, 2.0f));
        displayBar.ShowGames();
    }

    /// <summary>
    /// Opening the dialog blocks the board at once; closing restores it only after
    /// AllowInteraction's delay, so a board tap ending in that 0.25 s is ignored.
    /// </summary>
    private void ToggleResignWindow()
    {
        resignWindow.SetActive(!resignWindow.activeSelf);
        chatWindow.SetActive(false);
        if (resignWindow.activeSelf)
            canInteractWithBoard = false;
        else
            StartCoroutine(AllowInteraction());
    }

    private void OnConfirmResign()
    {
        ToggleResignWindow();
        // The pair -1, -1 is what SendMove reads as a resignation.
        StartCoroutine(SendMove(GameID, -1, -1));
    }

    private void OnSendChatPressed()
    {
        if (chatField.text != string.Empty)
        {
            // StartCoroutine runs SendMessage up to its first yield right away, so the form
            // captures the text before the next line clears the field.
            StartCoroutine(SendMessage(GameID));
        }
        chatField.text = string.Empty;
    }

    /// <summary>
    /// Loads the history before showing the window, then scrolls to the bottom (0 is the bottom of
    /// a ScrollRect).
    /// </summary>
    private IEnumerator OnChatPressed()
    {
        yield return StartCoroutine(GetMessages(GameID));
        chatWindow.SetActive(true);
        chatScroll.verticalNormalizedPosition = 0;
        canInteractWithBoard = false;
        resignWindow.SetActive(false);
    }

    private void OnCloseChatPressed()
    {
        chatWindow.SetActive(false);
        StartCoroutine(AllowInteraction());
    }

    /// <summary>
    /// Shared by both window close paths; a close followed by a reopen within 0.25 s still ends
    /// with the flag set true.
    /// </summary>
    public IEnumerator AllowInteraction()
    {
        yield return new WaitForSeconds(0.25f);
        canInteractWithBoard = true;
    }

    /// <summary>
    /// A GameInfo in the hit's parents means an online game from the list; otherwise the hit is the
    /// local game entry and its state is reloaded from PlayerPrefs.
    /// </summary>
    private void OnGameButtonPressed(RaycastHit hit)
    {
        if (displayBar.createGameWindow.activeSelf)
            displayBar.ToggleCreateGame();

        GameInfo gameInfo = hit.collider.GetComponentInParent<GameInfo>();
        if (gameInfo)
        {
            GameID = gameInfo.gameid;
            BlackPlayerID = gameInfo.blackplayerid;
            WhitePlayerID = gameInfo.whiteplayerid;
            CurrentGame = gameInfo.game;
            usernameText.gameObject.SetActive(true);
            usernameText.text = gameInfo.oppUsername;
            // Name colour follows the player's own colour: black when the stored id is the black
            // player's.
            usernameText.color = gameInfo.blackplayerid == PlayerPrefs.GetInt("id") ? Color.black : Color.white;
            UpdateBoard();
            // Destroy is deferred to the end of the frame, so the old turn marker is only removed
            // after the new one is assigned.
            Destroy(turnModel);
            winModel.SetActive(false);
            rematchModel.transform.eulerAngles = new Vector3(0, 0, 180);
            turnModel = Instantiate((BlackPlayerID == PlayerPrefs.GetInt("id")) ? blackTurnPrefab : whiteTurnPrefab, transform.parent);
        }
        else
        {
            GameID = -1;
            CurrentGame.UpdateBoard(PlayerPrefs.GetString("localgamestate"));
            UpdateBoard();
            Destroy(turnModel);
            winModel.SetActive(false);
            rematchModel.transform.eulerAngles = new Vector3(0, 0, 180);
            turnModel = Instantiate(localGameTurnModel, transform.parent);
        }
        StartCoroutine(camController.PanCamera(gameCamPos, 1.0f, 4.0f));
        displayBar.toggleCreateGameButton.gameObject.SetActive(false);
        displayBar.refreshButton.gameObject.SetActive(false);
        displayBar.backButton.gameObject.SetActive(true);

        // Puts the rematch button back in its unflipped state, with child 0 hidden and children 1,
        // 2, 3 and 5 shown, as FlipButton does for show = false.
        rematchModel.transform.GetChild(0).gameObject.SetActive(false);
        rematchModel.transform.GetChild(1).gameObject.SetActive(true);
        rematchModel.transform.GetChild(2).gameObject.SetActive(true);
        rematchModel.transform.GetChild(3).gameObject.SetActive(true);
        rematchModel.transform.GetChild(5).gameObject.SetActive(true);

        // Only when the player to move opens a finished online game are the winning sequence
        // played and the result posted from this device.
        if (IsTurnPlayer() && CurrentGame.GameOver())
        {
            StartCoroutine(ShowWinningSequence());
            StartCoroutine(EndGame(GameID));
        }

        OnClearPressed();
        // Starts the marker turned the other way from its final angle, so the flip in FlipTurn
        // rotates it into place.
        turnModel.transform.eulerAngles = new Vector3(IsTurnPlayer() ? 180 : 0, 0, 180);
        StartCoroutine(FlipTurn(1.0f));
    }

    /// <summary>
    /// In the local game this is true only while White is to move; online it compares the side to
    /// move with the id saved in PlayerPrefs.
    /// </summary>
    public bool IsTurnPlayer()
    {
        return (GameID == -1 && CurrentGame.TurnPlayer == Game.WHITE)
                   || (CurrentGame.TurnPlayer == Game.WHITE && WhitePlayerID == PlayerPrefs.GetInt("id"))
                   || (CurrentGame.TurnPlayer == Game.BLACK && BlackPlayerID == PlayerPrefs.GetInt("id"));
    }

    /// <summary>
    /// Posts one move: turn count, player id, both positions and the full game state string; a
    /// resignation is applied locally and animated before it is sent.
    /// </summary>
    public IEnumerator SendMove(int gameid, int greymove, int colormove)
    {
        if (greymove == -1 && colormove == -1)
        {
            CurrentGame.Resign();
            yield return StartCoroutine(ShowWinningSequence());
        }

        WWWForm form = new WWWForm();
        form.AddField("gameid_post", gameid);
        form.AddField("moveid_post", CurrentGame.GetTurnCount());
        form.AddField("playerid_post", PlayerPrefs.GetInt("id"));
        form.AddField("greymove_post", greymove);
        form.AddField("colormove_post", colormove);
        form.AddField("gamestate_post", CurrentGame.ToString());
        WWW www = new WWW(moveURL, form);

        yield return new WaitUntil(() => www.isDone);
        // The ad is requested once the request completes, without reading its response.
        UnityAds.instance.ShowAd();
    }

    /// <summary>
    /// Uses the turn count as the message id, then reloads the whole chat once the post finishes.
    /// </summary>
    public IEnumerator SendMessage(int gameid)
    {
        WWWForm form = new WWWForm();
        form.AddField("gameid_post", gameid);
        form.AddField("messageid_post", CurrentGame.GetTurnCount());
        form.AddField("playerid_post", PlayerPrefs.GetInt("id"));
        form.AddField("message_post", chatField.text);
        WWW www = new WWW(sendMessageURL, form);

        yield return new WaitUntil(() => www.isDone);
        yield return StartCoroutine(GetMessages(GameID));
    }

    /// <summary>
    /// Each response line is "id:text"; for "12:hi: there" the id is 12 and the text is "hi:
    /// there", because only the part before the first colon is cut off.
    /// </summary>
    public IEnumerator GetMessages(int gameid)
    {
        chatWindow.SetActive(true);
        foreach (Transform t in content)
        {
            // Destroy is deferred, so old bubbles stay until the end of the frame, while new ones
            // are added below.
            Destroy(t.gameObject);
        }
        WWWForm form = new WWWForm();
        form.AddField("gameid_post", gameid);

        WWW www = new WWW(getMessagesURL, form);
        yield return new WaitUntil(() => www.isDone);
        foreach (string line in www.text.Split('\n'))
        {
            if (line != string.Empty)
            {
                string idString = line.Split(':')[0];
                // A part that doesn't parse leaves id at 0, and that line is drawn as someone
                // else's message unless the stored id is also 0.
                int.TryParse(idString, out int id);
                string msg = line.Substring(idString.Length + 1);
                GameObject message = Instantiate(messagePrefab, content);

                // The hidden Text on the root sizes the layout entry; the visible copy inside the
                // outline is positioned from that size.
                Text invisText = message.GetComponent<Text>();
                Transform chatOutline = message.transform.GetChild(0);
                Text actualText = chatOutline.GetComponentInChildren<Text>();

                invisText.text = msg;
                actualText.text = msg;

                if (id != PlayerPrefs.GetInt("id"))
                {
                    chatOutline.GetComponentInChildren<Image>().sprite = theirChatSprite;
                }

                // Waiting a frame lets the layout group compute the message rect sizes that the
                // positioning below reads.
                yield return new WaitForEndOfFrame();
                chatOutline.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    -(message.GetComponent<RectTransform>().rect.width / 2),
                    -(message.GetComponent<RectTransform>().rect.height / 2)
                );
                chatOutline.GetComponent<RectTransform>().offsetMax = Vector3.zero;
                chatOutline.GetComponent<RectTransform>().offsetMin = Vector3.zero;

                actualText.rectTransform.anchoredPosition = new Vector2(
                    actualText.rectTransform.anchoredPosition.x,
                    -(actualText.rectTransform.rect.height / 2)
                );
                if (id == PlayerPrefs.GetInt("id"))
                {
                    // Own messages move right by the content width minus horizontal padding minus
                    // the bubble width, so they end at the right edge.
                    chatOutline.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    content.GetComponent<RectTransform>().rect.width
                    - (verticalLayoutGroup.padding.left + verticalLayoutGroup.padding.right)
                    - message.GetComponent<RectTransform>().rect.width,
                    chatOutline.GetComponent<RectTransform>().anchoredPosition.y);
                }
            }
        }
        yield return new WaitForEndOfFrame();
        chatScroll.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// Returns the length of the longest line: "ab\ncde" gives 3, and an empty string gives 0.
    /// </summary>
    public static int GetMaxCharacters(string s)
    {
        int numChars = 0;
        foreach (string segment in s.Split('\n'))
        {
            if (segment.Length > numChars)
            {
                numChars = segment.Length;
            }
        }
        return numChars;
    }

    /// <summary>
    /// The player's own id maps to the saved username; any other id takes the opponent name shown
    /// on the board.
    /// </summary>
    string GetUsername(int id)
    {
        if (id == PlayerPrefs.GetInt("id"))
        {
            return PlayerPrefs.GetString("username");
        }
        else
        {
            return usernameText.text;
        }
    }

    /// <summary>
    /// Greedy word wrap: for "hello big world" with limit 10, "hello " counts 6, "big" fits since 9
    /// &lt; 10, "world" would reach 15, so the result is "hello big\nworld".
    /// </summary>
    public static string MultilineSplit(string s, int limit)
    {
        string combined = "";
        int curCharCount = 0;
        foreach (var word in s.Split(' '))
        {
            // The test is strict, so a line's counted length, trailing space included, stays below
            // limit; a word longer than limit still goes whole onto its own line.
            if (curCharCount + word.Length < limit)
            {
                combined += word + " ";
                curCharCount += word.Length + 1;
            }
            else
            {
                if (combined.Length > 0)
                    combined = combined.Substring(0, combined.Length - 1);
                combined += "\n" + word + " ";
                curCharCount = word.Length + 1;
            }
        }
        // Removes the trailing space that every appended word carries.
        combined = combined.Substring(0, combined.Length - 1);
        return combined;
    }

    /// <summary>
    /// Posts the final result code: 1 for 'B', 2 for 'W', and 0 for 'G' or any other value.
    /// </summary>
    public IEnumerator EndGame(int gameid)
    {
        WWWForm form = new WWWForm();
        form.AddField("gameid_post", gameid);
        int result = 0;
        switch (CurrentGame.GetWinningPlayer())
        {
            case 'B':
                result = 1;
                break;
            case 'W':
                result = 2;
                break;
            case 'G':
                result = 0;
                break;
        }
        form.AddField("result_post", result);
        WWW www = new WWW(endURL, form);
        yield return new WaitUntil(() => www.isDone);
    }

    /// <summary>
    /// Rebuilds every piece from CurrentGame, which also removes the preview pieces that SpawnPiece
    /// placed for an unsent move.
    /// </summary>
    public void UpdateBoard()
    {
        foreach (Transform t in pieces)
        {
            Destroy(t.gameObject);
        }
        for (int i = 0; i < Game.NUM_ROWS; i++)
        {
            for (int j = 0; j < Game.NUM_COLS; j++)
            {
                char piece = CurrentGame.GetPiece(i, j);
                if (piece != Game.NONE)
                {
                    SpawnPiece(i, j, piece, -0.57f);
                }
            }
        }
    }

    /// <summary>
    /// Pieces use the same grid mapping as the squares; a piece character other than 'B', 'W' or
    /// 'G' keeps the prefab's material.
    /// </summary>
    public void SpawnPiece(int row, int col, char piece = '.', float zPos = -0.57f, bool simulated = false)
    {
        GameObject p = Instantiate(piecePrefab, pieces);
        // Unary minus is applied before the integer division, so an odd count is truncated toward
        // zero: with 9 rows, -9 / 2 is -4 and row 0 sits at x = -4.
        p.transform.position = new Vector3(-Game.NUM_ROWS / 2 + row, -Game.NUM_COLS / 2 + col, zPos);
        switch (piece)
        {
            case 'B':
                p.GetComponent<Renderer>().material = blackMat;
                break;
            case 'W':
                p.GetComponent<Renderer>().material = whiteMat;
                break;
            case 'G':
                p.GetComponent<Renderer>().material = greyMat;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Square names, tags and the Square component's row and column are what the raycast in Update
    /// reads back.
    /// </summary>
    private void CreateBoard()
    {
        pieces = new GameObject("Pieces").transform;
        bool firstDark = true;
        for (int i = 0; i < Game.NUM_ROWS; ++i)
        {
            for (int j = 0; j < Game.NUM_COLS; ++j)
            {
                GameObject newObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                newObject.name = "Square (" + i + ", " + j + ")";
                newObject.tag = "Board";
                newObject.transform.parent = transform;
                newObject.transform.position = new Vector3(-Game.NUM_ROWS / 2 + i, -Game.NUM_COLS / 2 + j, 0);
                newObject.GetComponent<Renderer>().material = firstDark ? darkMat : lightMat;
                Square sqr = newObject.AddComponent<Square>();
                sqr.Row = i;
                sqr.Column = j;
                // The flag flips after every square and is not reset at a row's end, so whether
                // columns alternate depends on NUM_COLS being odd or even.
                firstDark = !firstDark;
            }
        }
    }

    /// <summary>
    /// Paints red every square that fails IsValidMove from the chosen square, across the whole
    /// grid.
    /// </summary>
    public void ShowIllegalMoves(Square square)
    {
        for (int row = 0; row < Game.NUM_ROWS; ++row)
        {
            for (int col = 0; col < Game.NUM_COLS; ++col)
            {
                if (!CurrentGame.IsValidMove(square.Row, square.Column, row, col))
                {
                    HighlightSquare(row, col, Color.red);
                }
            }
        }
    }

    /// <summary>
    /// Tints the square's own material copy instead of swapping materials; ClearHighlightedMoves
    /// resets the tint to white.
    /// </summary>
    public void HighlightSquare(int row, int col, Color color)
    {
        transform.GetChild(row * Game.NUM_COLS + col).GetComponent<Renderer>().material.color = color;
    }
    /// <summary>
    /// Takes a child index directly, the form WinningSequence holds.
    /// </summary>
    public void HighlightSquare(int index, Color color)
    {
        transform.GetChild(index).GetComponent<Renderer>().material.color = color;
    }

    public void ClearHighlightedMoves()
    {
        for (int row = 0; row < Game.NUM_ROWS; ++row)
        {
            for (int col = 0; col < Game.NUM_COLS; ++col)
            {
                int index = row * Game.NUM_COLS + col;
                transform.GetChild(index).GetComponent<Renderer>().material.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Cancels the move being built: resets both taps, removes highlights and previews, lowers Send
    /// and Clear, and zooms out.
    /// </summary>
    private void OnClearPressed()
    {
        if (!source.isPlaying)
            source.Play();
        firstMove = true;
        moveLocked = false;
        ClearHighlightedMoves();
        UpdateBoard();
        StartCoroutine(ToggleButton(sendModel, toggleButtonDuration, false));
        StartCoroutine(ToggleButton(clearModel, toggleButtonDuration, false));
        StartCoroutine(camController.ZoomOut(camZoomDuration, camZoomSpeed));
    }

    /// <summary>
    /// Commits the previewed move to CurrentGame, then sends it online or saves the state string
    /// for the local game.
    /// </summary>
    private void OnSendPressed()
    {
        if (!source.isPlaying)
            source.Play();
        firstMove = true;
        moveLocked = false;
        StartCoroutine(ToggleButton(sendModel, toggleButtonDuration, false));
        StartCoroutine(ToggleButton(clearModel, toggleButtonDuration, false));
        ClearHighlightedMoves();
        // Uses the greyMove and colorMove saved by the two taps; Send is only raised after both
        // are set.
        CurrentGame.MakeMove(greyMove.Row, greyMove.Column, colorMove.Row, colorMove.Column);
        UpdateBoard();
        if (GameID != -1)
            StartCoroutine(SendMove(GameID,
                Game.GetPositionFromRowAndCol(greyMove.Row, greyMove.Column),
                Game.GetPositionFromRowAndCol(colorMove.Row, colorMove.Column)));
        else
            PlayerPrefs.SetString("localgamestate", CurrentGame.ToString());

        if (CurrentGame.GameOver())
        {
            // A grey winner is shown as a draw without the winning sequence.
            if (CurrentGame.GetWinningPlayer() == Game.GREY)
            {
                turnModel.SetActive(false);
                drawModel.SetActive(true);
            }
            else
            {
                StartCoroutine(ShowWinningSequence());
            }
            // A finished local game clears its saved state and the "local" flag so a new local
            // game can be created.
            if (GameID == -1)
            {
                PlayerPrefs.SetInt("local", 0);
                PlayerPrefs.DeleteKey("localgamestate");
                displayBar.createLocalGameButton.interactable = true;
            }
        }
        // FlipTurn does nothing once the game is over.
        StartCoroutine(FlipTurn(1.0f));
    }

    /// <summary>
    /// Shows the winner marker, then either steps through the winning tiles or shows who resigned,
    /// plays the matching sound and flips the rematch button into view.
    /// </summary>
    private IEnumerator ShowWinningSequence()
    {
        turnModel.SetActive(false);
        winModel.SetActive(true);
        winModel.transform.eulerAngles = new Vector3(CurrentGame.GetWinningPlayer() == Game.BLACK ? 180 : 0, 0, 180);

        if (!CurrentGame.Resigned)
        {
            // The camera zooms on the third entry, so WinningSequence needs at least three child
            // indices here.
            int winningTileIndex = CurrentGame.WinningSequence[2];
            Square s = transform.GetChild(winningTileIndex).GetComponent<Square>();
            yield return StartCoroutine(camController.ZoomIn(1.0f, s.Row, s.Column, 5.0f));
            foreach (int tileIndex in CurrentGame.WinningSequence)
            {
                HighlightSquare(tileIndex, Color.green);
                dingSound.Play();
                yield return new WaitForSeconds(0.5f);
            }
            yield return StartCoroutine(camController.ZoomOut(camZoomDuration, camZoomSpeed));
        }
        else
        {
            // "You Resigned!" is shown when this device's player is not the one to move; otherwise
            // the opponent's shown name is used.
            string winText = (!IsTurnPlayer() ? "You " : usernameText.text + " ") + "Resigned!";
            StartCoroutine(displayBar.SpawnText(winText, 1.0f, 1.0f));
        }

        // For the player to move, a resignation plays the win sound and a normal win the lose
        // sound; for the other player it is the reverse.
        if (IsTurnPlayer())
        {
            if (CurrentGame.Resigned)
                winSound.Play();
            else
                loseSound.Play();
        }
        else
        {
            if (CurrentGame.Resigned)
                loseSound.Play();
            else
                winSound.Play();
        }
        yield return StartCoroutine(FlipButton(rematchModel, 1f, true));
    }

    /// <summary>
    /// Turns the marker half a turn about x over duration seconds, then snaps it to 0 for the
    /// player to move or 180 otherwise.
    /// </summary>
    private IEnumerator FlipTurn(float duration)
    {
        if (!CurrentGame.GameOver())
        {
            float timer = 0;
            if (!turnSound.isPlaying)
                turnSound.Play();
            while (timer < duration)
            {
                timer += Time.deltaTime;
                yield return new WaitForEndOfFrame();
                turnModel.transform.Rotate(new Vector3(Time.deltaTime * 180 / duration, 0, 0));
            }
            turnModel.transform.eulerAngles = new Vector3(IsTurnPlayer() ? 0 : 180, 0, 180);
        }
    }

    /// <summary>
    /// Swaps which children are visible before the half turn: child 0 when showing, children 1, 2,
    /// 3 and 5 when hiding; child 4 is left alone.
    /// </summary>
    private IEnumerator FlipButton(GameObject button, float duration, bool show)
    {
        AudioSource buttonSource = button.GetComponent<AudioSource>();
        float timer = 0;
        button.transform.GetChild(0).gameObject.SetActive(show);
        button.transform.GetChild(1).gameObject.SetActive(!show);
        button.transform.GetChild(2).gameObject.SetActive(!show);
        button.transform.GetChild(3).gameObject.SetActive(!show);
        button.transform.GetChild(5).gameObject.SetActive(!show);
        if (buttonSource && !buttonSource.isPlaying)
        {
            buttonSource.Play();
        }
        while (timer < duration)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
            button.transform.Rotate(new Vector3(Time.deltaTime * 180 / duration, 0, 0));
        }
        button.transform.eulerAngles = new Vector3(show ? 180 : 0, 0, 180);
    }

    /// <summary>
    /// Slides a 3D button to buttonActiveZPos when showing or to z 0 when hiding; the sound plays
    /// only when showing.
    /// </summary>
    public IEnumerator ToggleButton(GameObject button, float duration, bool show)
    {
        AudioSource buttonSource = button.GetComponent<AudioSource>();
        float timer = 0;
        if (show && buttonSource && !buttonSource.isPlaying)
        {
            buttonSource.Play();
        }
        Vector3 target = new Vector3(button.transform.position.x, button.transform.position.y, show ? buttonActiveZPos : 0);
        while (timer < duration)
        {
            timer += Time.deltaTime;
            yield return new WaitForEndOfFrame();
            // Lerping from the current position by deltaTime / duration each frame only closes
            // part of the gap, so the button never quite arrives until the snap below.
            button.transform.position = Vector3.Lerp(button.transform.position, target, Time.deltaTime / duration);
        }
        // The exact snap is what lets the z equality check in Update accept taps on the button.
        button.transform.position = target;
        // Materials change only after the slide, so the button keeps its old enabled or disabled
        // look while it moves.
        button.transform.GetChild(0).GetComponent<Renderer>().material = show ? buttonMat : disabledMat;
        button.transform.GetChild(1).GetComponent<Renderer>().material = show ? textMat : disabledMat;
    }

    /// <summary>
    /// Starts a rematch between the same two player ids, leaves the game view through the display
    /// bar and resets every per-move flag, button and highlight.
    /// </summary>
    private void StartNewGame()
    {
        if (!source.isPlaying)
            source.Play();
        CurrentGame = new Game();
        StartCoroutine(displayBar.CreateGame(BlackPlayerID, WhitePlayerID));
        displayBar.OnBackPressed();
        winModel.SetActive(false);
        turnModel.SetActive(true);
        turnModel.transform.eulerAngles = new Vector3(0, 0, 180);
        firstMove = true;
        moveLocked = false;
        // Restores the rematch button face material before the new game is drawn.
        rematchModel.transform.GetChild(0).GetComponent<Renderer>().material = buttonMat;
        StartCoroutine(ToggleButton(sendModel, toggleButtonDuration, false));
        StartCoroutine(ToggleButton(clearModel, toggleButtonDuration, false));
        ClearHighlightedMoves();
        UpdateBoard();
    }
}
