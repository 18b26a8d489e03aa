/*
 * Builds the Main scene in code and then hands the program to Player.Run with console input. Build
 * makes every object and sets the public fields of Board, Login, DisplayBar and CameraController
 * to them in one call, so by the next Engine.Frame those scripts have their references when Start
 * runs. Make places an object under a parent at a local position. UI, Label, Target, ButtonModel
 * and GameButton build on Make and fix the child order that GetChild calls depend on.
 * Engine.LoadScene destroys every object before it calls a scene's builder, so a load through it
 * runs Build on an empty scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// The start: builds the scene "Main" in code, as the Unity scene held it, and plays it from typed commands.
public static class MainScene
{
    public static void Main(string[] args)
    {
        // Build is registered under Main before Player.Run takes over; Engine.LoadScene looks a
        // scene's builder up by this name in SceneManager.builders.
        SceneManager.Register("Main", Build);
        Player.Run(Console.In);
    }

    // Every object that a script's public field names, with those fields set.
    private static void Build()
    {
        new GameObject("eventSystem", typeof(EventSystem));
        new GameObject("unityAds", typeof(UnityAds));
        // The camera stands at z -20. Camera.ScreenPointToRay starts its rays at that z, and
        // Physics.Raycast only hits boxes at or beyond it, so every collider built here, at z -0.3
        // or 0, is in reach.
        GameObject mainCamera = Make("mainCamera", null, 0, 0, -20, typeof(Camera), typeof(CameraController));
        mainCamera.tag = "MainCamera";
        CameraController camController = mainCamera.GetComponent<CameraController>();

        // Board: its own children are only the squares that CreateBoard makes.
        Board board = Make("board", null, 0, 0, 0, typeof(Board), typeof(AudioSource)).GetComponent<Board>();
        // The materials are set before the buttons below because ButtonModel reads
        // board.disabledMat when it is called; set afterwards, sendModel and clearModel would get
        // null.
        board.darkMat = new Material("darkMat", Color.white);
        board.lightMat = new Material("lightMat", Color.white);
        board.whiteMat = new Material("whiteMat", Color.white);
        board.blackMat = new Material("blackMat", Color.black);
        board.greyMat = new Material("greyMat", Color.grey);
        board.disabledMat = new Material("disabledMat", Color.grey);
        board.textMat = new Material("textMat", Color.white);
        board.buttonMat = new Material("buttonMat", Color.green);
        board.pivot = Make("pivot", null, -6.85f, 0, 0);
        board.lowerHinges = Make("lowerHinges", null, -6.85f, 0, 0);
        Make("hinge", board.lowerHinges.transform, 0, 3, 0);
        Make("hinge", board.lowerHinges.transform, 0, -3, 0);
        // Face and text both receive the one disabledMat object. Renderer.material's getter gives
        // a renderer its own copy on first read, so a later colour change made through material
        // touches only that renderer, not board.disabledMat.
        board.sendModel = ButtonModel("sendModel", 7, -2, 0, "SendButton", board.disabledMat);
        board.clearModel = ButtonModel("clearModel", 7, -4, 0, "ClearButton", board.disabledMat);
        // At z -0.3 the rematch, chat and resign targets are nearer the camera than anything at z
        // 0. Physics.Raycast keeps the hit with the smallest z, so these targets win any overlap.
        board.rematchModel = Make("rematchModel", null, 7, 4, -0.3f);
        // Each target's 2 by 1 box centres on rematchModel's (7, 4) plus its offset: rematch spans
        // y 3.5 to 4.5, chat 2 to 3 and resign 0.5 to 1.5, so the three boxes do not overlap.
        Target("rematch", board.rematchModel.transform, 0, 0, "RematchButton").GetComponent<Renderer>().material = board.buttonMat;
        Target("chat", board.rematchModel.transform, 0, -1.5f, "ChatButton");
        Target("resign", board.rematchModel.transform, 0, -3, "ResignButton");
        Make("chatLabel", board.rematchModel.transform, 0, -1.5f, 0);
        Make("frame", board.rematchModel.transform, 0, 0, 0);
        Make("resignLabel", board.rematchModel.transform, 0, -3, 0);
        board.turnModel = Make("turnModel", null, 0, 7, 0);
        board.winModel = Make("winModel", null, 0, 7, 0);
        board.drawModel = Make("drawModel", null, 0, 7, 0);
        board.usernameText = Make("usernameText", null, 0, 6, 0, typeof(TextMesh)).GetComponent<TextMesh>();
        Transform sounds = Make("sounds", null, 0, 0, 0).transform;
        board.turnSound = Make("turnSound", sounds, 0, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
        board.dingSound = Make("dingSound", sounds, 0, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
        board.pieceSound = Make("pieceSound", sounds, 0, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
        board.winSound = Make("winSound", sounds, 0, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
        board.loseSound = Make("loseSound", sounds, 0, 0, 0, typeof(AudioSource)).GetComponent<AudioSource>();
        board.theirChatSprite = new Sprite("theirChatSprite");

        // Prefabs sit under an inactive root.
        Transform prefabs = Make("prefabs", null, 0, 0, 0).transform;
        // An inactive root makes every prefab below it inactive in hierarchy, so FindObjectsOfType
        // skips them: their scripts get no Start or Update, and Physics.Raycast never hits their
        // colliders. Instantiate copies each object's own active flag, which stays true here, so a
        // clone under an active parent is live.
        prefabs.gameObject.SetActive(false);
        board.piecePrefab = Make("piecePrefab", prefabs, 0, 0, 0, typeof(Renderer));
        board.blackTurnPrefab = Make("blackTurnPrefab", prefabs, 0, 7, 0);
        board.whiteTurnPrefab = Make("whiteTurnPrefab", prefabs, 0, 7, 0);
        board.localGameTurnModel = Make("localGameTurnModel", prefabs, 0, 7, 0);
        board.messagePrefab = UI<Text>("messagePrefab", prefabs).gameObject;
        UI<Image>("bubble", board.messagePrefab.transform).sprite = new Sprite("myChatSprite");
        // GetChild(0) is the bubble made on the line above, the message's first child, so the text
        // sits inside the bubble; swapping these two lines changes that index.
        UI<Text>("text", board.messagePrefab.transform.GetChild(0));

        // The login and register windows, and the in-game windows.
        Transform canvas = UI<RectTransform>("canvas", null);
        camController.controlText = Label("controlText", canvas, "Drag to move, double tap to zoom out");
        Login login = Make("login", null, 0, 0, 0, typeof(Login)).GetComponent<Login>();
        login.autoLogin = true;
        login.board = board;
        login.loginGO = UI<RectTransform>("loginGO", canvas).gameObject;
        login.loginUsername = UI<InputField>("loginUsername", login.loginGO.transform);
        login.loginPassword = UI<InputField>("loginPassword", login.loginGO.transform);
        login.loginButton = UI<Button>("loginButton", login.loginGO.transform);
        login.createAccountButton = UI<Button>("createAccountButton", login.loginGO.transform);
        login.errorText = Label("errorText", login.loginGO.transform, "");
        login.registerGO = UI<RectTransform>("registerGO", canvas).gameObject;
        Transform register = login.registerGO.transform;
        login.registerUsername = UI<InputField>("registerUsername", register);
        login.usernameImage = UI<Image>("usernameImage", register);
        login.registerEmail = UI<InputField>("registerEmail", register);
        login.emailImage = UI<Image>("emailImage", register);
        login.registerPassword = UI<InputField>("registerPassword", register);
        login.passwordImage = UI<Image>("passwordImage", register);
        login.registerConfirm = UI<InputField>("registerConfirm", register);
        login.confirmImage = UI<Image>("confirmImage", register);
        login.registerButton = UI<Button>("registerButton", register);
        login.registerCloseButton = UI<Button>("registerCloseButton", register);
        login.greenCheckmark = new Sprite("greenCheckmark");
        login.redX = new Sprite("redX");
        login.accountCreatedTextGO = Label("accountCreatedTextGO", canvas, "Account created!").gameObject;
        board.chatWindow = UI<RectTransform>("chatWindow", canvas).gameObject;
        board.chatScroll = UI<ScrollRect>("chatScroll", board.chatWindow.transform);
        board.content = UI<VerticalLayoutGroup>("content", board.chatScroll.transform).transform;
        board.chatField = UI<InputField>("chatField", board.chatWindow.transform);
        board.sendChatButton = UI<Button>("sendChatButton", board.chatWindow.transform);
        board.closeChatButton = UI<Button>("closeChatButton", board.chatWindow.transform);
        board.resignWindow = UI<RectTransform>("resignWindow", canvas).gameObject;
        Label("resignText", board.resignWindow.transform, "Resign?");
        board.yesResignButton = UI<Button>("yesResignButton", board.resignWindow.transform);
        board.noResignButton = UI<Button>("noResignButton", board.resignWindow.transform);

        // The menu lives under DisplayBar's object: it shows once DisplayBar is made active.
        DisplayBar displayBar = UI<DisplayBar>("displayBar", canvas);
        Transform menu = displayBar.transform;
        board.displayBar = login.displayBar = displayBar;
        displayBar.board = board;
        displayBar.usernameText = Label("usernameText", menu, "");
        displayBar.toggleCreateGameButton = UI<Button>("toggleCreateGameButton", menu);
        displayBar.refreshButton = UI<Button>("refreshButton", menu);
        displayBar.backButton = UI<Button>("backButton", menu);
        displayBar.rulesButton = UI<Button>("rulesButton", menu);
        displayBar.soundButton = UI<Button>("soundButton", menu);
        displayBar.soundButton.gameObject.AddComponent<Image>();
        UI<RectTransform>("soundOffIcon", displayBar.soundButton.transform);
        displayBar.zoomButton = UI<Button>("zoomButton", menu);
        displayBar.zoomButton.gameObject.AddComponent<Image>();
        UI<RectTransform>("zoomOffIcon", displayBar.zoomButton.transform);
        displayBar.profileButton = UI<Button>("profileButton", menu);
        displayBar.logoutButton = UI<Button>("logoutButton", menu);
        displayBar.toggleRemoveAdsButton = UI<Button>("toggleRemoveAdsButton", menu);
        displayBar.createGameWindow = UI<RectTransform>("createGameWindow", menu).gameObject;
        displayBar.opponentField = UI<InputField>("opponentField", displayBar.createGameWindow.transform);
        displayBar.createGameButton = UI<Button>("createGameButton", displayBar.createGameWindow.transform);
        displayBar.createLocalGameButton = UI<Button>("createLocalGameButton", displayBar.createGameWindow.transform);
        displayBar.closeCreateGameButton = UI<Button>("closeCreateGameButton", displayBar.createGameWindow.transform);
        displayBar.rulesWindow = UI<RectTransform>("rulesWindow", menu).gameObject;
        displayBar.rulesText = Label("rulesText", displayBar.rulesWindow.transform, "");
        displayBar.leftArrowButton = UI<Button>("leftArrowButton", displayBar.rulesWindow.transform);
        displayBar.rightArrowButton = UI<Button>("rightArrowButton", displayBar.rulesWindow.transform);
        displayBar.closeRulesButton = UI<Button>("closeRulesButton", displayBar.rulesWindow.transform);
        displayBar.profileWindow = UI<RectTransform>("profileWindow", menu).gameObject;
        Label("stats", displayBar.profileWindow.transform, "");
        displayBar.closeProfileButton = UI<Button>("closeProfileButton", displayBar.profileWindow.transform);
        displayBar.removeAdsWindow = UI<RectTransform>("removeAdsWindow", menu).gameObject;
        Label("removeAdsText", displayBar.removeAdsWindow.transform, "Remove ads");
        displayBar.closeRemoveAdsButton = UI<Button>("closeRemoveAdsButton", displayBar.removeAdsWindow.transform);
        displayBar.loadingOverlay = UI<RectTransform>("loadingOverlay", menu).gameObject;
        // This prefab is made together with the menu's windows but is parented to the inactive
        // prefabs root, so, like the other prefabs, it is kept out of FindObjectsOfType and
        // Raycast.
        displayBar.fadingTextPrefab = UI<Text>("fadingTextPrefab", prefabs).gameObject;

        // The game lists, left of the board where the menu's camera looks.
        displayBar.yourTurnGames = Make("yourTurnGames", menu, -13.7f, 0, 0).transform;
        // The menu sits at the origin, so this heading lands at world (-13.7, 2.5, 0).
        Make("yourTurnHeading", displayBar.yourTurnGames, 0, 2.5f, 0, typeof(TextMesh)).GetComponent<TextMesh>().text = "Your turn";
        displayBar.localGame = GameButton("localGame", displayBar.yourTurnGames, board.greyMat);
        // Child 2 is the opponent TextMesh, so the local game shows Local game in the place where
        // an opponent's name would go.
        displayBar.localGame.transform.GetChild(2).GetComponent<TextMesh>().text = "Local game";
        displayBar.theirTurnGames = Make("theirTurnGames", menu, -13.7f, 0, 0).transform;
        Make("theirTurnHeading", displayBar.theirTurnGames, 0, 2.5f, 0, typeof(TextMesh)).GetComponent<TextMesh>().text = "Their turn";
        displayBar.gameDisplayPrefab = GameButton("gameDisplayPrefab", prefabs, null);
    }

    // An object under a parent, at a local position.
    private static GameObject Make(string name, Transform parent, float x, float y, float z, params Type[] components)
    {
        GameObject made = new GameObject(name, components);
        // The parent is set first and the position second. The parent setter keeps the world
        // position, so a localPosition set before it would be shifted: a hinge given (0, 3, 0)
        // before it is parented to (-6.85, 0, 0) would end up at local (6.85, 3, 0).
        made.transform.parent = parent;
        made.transform.localPosition = new Vector3(x, y, z);
        return made;
    }

    // A UI object carrying T.
    private static T UI<T>(string name, Transform parent)
    {
        // Passing RectTransform makes the GameObject constructor use one as the transform. When T
        // is RectTransform it is listed twice, but the constructor's loop skips it, so only one is
        // attached and GetComponent returns the transform.
        return Make(name, parent, 0, 0, 0, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    private static Text Label(string name, Transform parent, string text)
    {
        Text label = UI<Text>(name, parent);
        label.text = text;
        return label;
    }

    // A tagged box that a tap can hit.
    private static GameObject Target(string name, Transform parent, float x, float y, string tag)
    {
        GameObject target = Make(name, parent, x, y, 0, typeof(Renderer), typeof(BoxCollider));
        target.tag = tag;
        // Physics.Raycast takes localScale as the box size, so the box is 2 wide and 1 high around
        // the target's position.
        target.transform.localScale = new Vector3(2, 1, 1);
        return target;
    }

    // A 3D button: child 0 the tapped face, child 1 its text.
    private static GameObject ButtonModel(string name, float x, float y, float z, string tag, Material material)
    {
        GameObject model = Make(name, null, x, y, z);
        // Only the face gets a BoxCollider, so a tap on the button hits the face and its tag. The
        // text child has just a Renderer with the same material object.
        Target(name + "Face", model.transform, 0, 0, tag).GetComponent<Renderer>().material = material;
        Make(name + "Text", model.transform, 0, 0, 0, typeof(Renderer)).GetComponent<Renderer>().material = material;
        return model;
    }

    // A game in the menu: child 1 its colour, 2 the opponent, 3 the turn.
    private static GameObject GameButton(string name, Transform parent, Material material)
    {
        // The collider is on the button itself, 6 by 3 around its position, so a tap anywhere on
        // it hits the GameButton tag rather than a child.
        GameObject button = Make(name, parent, 0, 0, 0, typeof(BoxCollider));
        button.tag = "GameButton";
        button.transform.localScale = new Vector3(6, 3, 1);
        // The frame is made first, so it takes index 0, and colour, opponent and turn take 1, 2
        // and 3; reordering these calls shifts what GetChild(2) returns.
        Make("frame", button.transform, 0, 0, 0);
        Make("colour", button.transform, -2, 0, 0, typeof(Renderer)).GetComponent<Renderer>().material = material;
        Make("opponent", button.transform, 0, 0.5f, 0, typeof(TextMesh));
        Make("turn", button.transform, 0, -0.5f, 0, typeof(TextMesh));
        return button;
    }
}
