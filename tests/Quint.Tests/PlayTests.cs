/*
 * Drives the whole game through command lines of the kind the Player stub reads (click, type, tap,
 * drag, wait, show) and checks the text that show prints. Accounts and games are seeded beforehand
 * with the static Scene helpers. Post calls the server's scripts by name, so a test can both
 * prepare the server and read back what the play changed there. InOrder is the main check: each
 * fragment must appear after the previous match, so a repeated fragment needs repeated
 * occurrences. Restart runs a further batch of commands, and the tests that use it check what
 * carries over from the first batch, such as the saved login.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Scene;

// One run of the game, a part of it or a few related parts, as a person plays them.
public class PlayTests
{
    // Each part is seen, after the one before it.
    private static void InOrder(string output, params string[] parts)
    {
        // Search position in the output; it only moves forward, so a fragment seen earlier cannot
        // satisfy a later part.
        int at = 0;
        foreach (string part in parts)
        {
            int found = output.IndexOf(part, at);
            // On failure the message shows the output not yet searched, where the missing part was
            // expected.
            Assert.True(found >= 0, "not seen next: " + part + "\n" + output.Substring(at));
            // Skipping past the whole match means a part listed twice needs two occurrences; the
            // three "registerButton disabled" parts below need three separate listings.
            at = found + part.Length;
        }
    }

    /// <summary>
    /// The server's state string for a game, read through get_turn.php; tests compare it with
    /// State(...) or check its first character.
    /// </summary>
    private static string Game(int id)
    {
        return Post("get_turn.php", ("gameid_post", id));
    }

    /// <summary>
    /// The form marks each field as it is typed: a taken name, "newcomer@quint" (no dot after the
    /// host, as in the email test of RulesTests) and a differing confirmation all show redX. The
    /// button stays disabled until every mark is green. Clicking it while disabled is refused by
    /// the Player, which prints the "no active, interactable button" line expected among the
    /// fragments.
    /// </summary>
    [Fact]
    public void RegisterChecksEveryFieldBeforeTheAccountIsMade()
    {
        var taken = NewUser();
        string output = Play("click createAccountButton", "type registerUsername " + taken.Name, "type registerEmail newcomer@quint",
            "type registerPassword pw", "type registerConfirm px", "wait 0.1", "show registerGO", "click registerButton",
            "type registerUsername newcomer", "type registerEmail newcomer@quint.example.com", "type registerConfirm pw", "wait 0.1",
            "show registerGO", "type registerEmail newcomer@quint", "show registerButton", "type registerEmail newcomer@quint.example.com",
            "type registerConfirm px", "show registerButton", "type registerConfirm pw", "type registerPassword", "show registerButton",
            "type registerPassword pw", "click registerButton", "wait 0.1", "show canvas");
        // "registerButton\n" ends the line right after the name, so it matches only an enabled
        // button. The three disabled listings that follow come, in that order, from the bad email,
        // the differing confirmation and the emptied password. "type registerPassword" with no
        // words sets the field to an empty string.
        InOrder(output, "usernameImage sprite=redX", "emailImage sprite=redX", "passwordImage sprite=greenCheckmark",
            "confirmImage sprite=redX", "registerButton disabled", "no active, interactable button registerButton",
            "usernameImage sprite=greenCheckmark", "emailImage sprite=greenCheckmark", "confirmImage sprite=greenCheckmark",
            "registerButton\n", "registerButton disabled", "registerButton disabled", "registerButton disabled",
            "accountCreatedTextGO text=\"Account created!\"");
        // The last "canvas" is the final show, so only that listing is checked; Show skips
        // inactive objects, so the form is gone once the account exists.
        Assert.DoesNotContain("registerGO", output.Substring(output.LastIndexOf("canvas")));
        // check_username.php answers with a numeric id only for a registered name.
        Assert.Matches("^[0-9]+$", Post("check_username.php", ("username_post", "newcomer")));
    }

    /// <summary>
    /// A wrong password leaves the error text. The right one, followed by 8 seconds of frames, ends
    /// on the menu with the camera at -13.7,0,-20 and the user's name in the display bar.
    /// </summary>
    [Fact]
    public void LogInSavesTheLoginAndPlaysTheIntroIntoTheMenu()
    {
        var user = NewUser();
        string output = Play("type loginUsername " + user.Name, "type loginPassword wrong", "click loginButton", "wait 0.1",
            "show errorText", "type loginPassword pw", "click loginButton", "wait 8", "show");
        InOrder(output, "errorText text=\"Wrong username or password\"", "mainCamera #MainCamera @-13.7,0,-20", "displayBar",
            "usernameText text=\"" + user.Name + "\"", "yourTurnGames");
        // The final bare show lists every active root, so loginGO missing from the output means
        // the login screen was deactivated.
        Assert.DoesNotContain("loginGO", output);
        // The typed password "pw" is what gets saved, together with the user's name and id.
        Assert.Equal((user.Name, "pw", user.Id), (PlayerPrefs.GetString("username"), PlayerPrefs.GetString("password"), PlayerPrefs.GetInt("id")));
    }

    /// <summary>
    /// After a login in the first run, the second run reaches the display bar without typing a
    /// name. Logging out brings back loginGO and sets the saved name and password to empty strings.
    /// </summary>
    [Fact]
    public void TheNextStartLogsInByItselfUntilLogOut()
    {
        var user = NewUser();
        Play(LogIn(user.Name));
        string output = Restart("wait 8", "show displayBar", "click logoutButton", "wait 0.1", "show canvas");
        InOrder(output, "displayBar", "usernameText text=\"" + user.Name + "\"", "canvas", "loginGO");
        // Only the last canvas listing, the one after the logout, is checked.
        Assert.DoesNotContain("displayBar", output.Substring(output.LastIndexOf("canvas")));
        Assert.Equal(("", ""), (PlayerPrefs.GetString("username"), PlayerPrefs.GetString("password")));
    }

    /// <summary>
    /// Four games are seeded: two with me as black and two with me as white, one of each already
    /// won.
    /// </summary>
    [Fact]
    public void GamesMenuListsWhoseTurnItIsAndRefreshes()
    {
        var me = NewUser();
        var opp = NewUser();
        // One white piece and four greys along the top row make five for White, since grey counts
        // for both colours, so the games seeded with this state are over.
        string won = State('B', (0, 0, 'W'), (0, 1, 'G'), (0, 2, 'G'), (0, 3, 'G'), (0, 4, 'G'));
        NewGame(me.Id, opp.Id);
        NewGame(opp.Id, me.Id);
        NewGame(opp.Id, me.Id, won);
        NewGame(me.Id, opp.Id, won);
        string output = Play([.. LogIn(me.Name), "show yourTurnGames", "show theirTurnGames"]);
        NewGame(me.Id, opp.Id);
        // The game created between the runs can only appear after the refresh in the second run.
        output += Restart("wait 8", "click refreshButton", "wait 1", "show yourTurnGames");
        // Each show of the list starts with the bare header line "yourTurnGames". Splitting there
        // and dropping the text before the first header gives lists[0] from the first run, with
        // its theirTurnGames listing after it, and lists[1] from the second run.
        string[] lists = output.Split("yourTurnGames\n").Skip(1).ToArray();
        InOrder(lists[0], "colour mat=blackMat", "opponent text=\"" + opp.Name + "\"", "turn text=\"Turn 1\"",
            "colour mat=blackMat", "turn text=\"See who won!\"", "theirTurnGames", "colour mat=whiteMat", "turn text=\"Turn 1\"");
        Assert.Single(Regex.Matches(lists[0].Split("theirTurnGames")[1], "GameButton"));
        // Three game buttons after the refresh, including the game created between the runs.
        Assert.Equal(3, Regex.Matches(lists[1], "GameButton").Count);
    }

    /// <summary>
    /// The create button stays disabled for a name the server does not know and for the player's
    /// own name. It is enabled only for another known player.
    /// </summary>
    [Fact]
    public void NewOnlineGameNeedsAnotherKnownPlayer()
    {
        var me = NewUser();
        var opp = NewUser();
        string output = Play([.. LogIn(me.Name), "click toggleCreateGameButton", "type opponentField " + opp.Name,
            "wait 0.1", "type opponentField nobody", "wait 0.1",
            "show createGameButton", "type opponentField " + me.Name, "wait 0.1", "show createGameButton",
            "type opponentField " + opp.Name, "wait 0.1", "click createGameButton", "wait 1", "show yourTurnGames"]);
        InOrder(output, "createGameButton disabled", "createGameButton disabled", "opponent text=\"" + opp.Name + "\"");
        // get_games.php lists open games as id;black;white lines in creation order, so the last
        // line is the new game, with the creator as black.
        Assert.EndsWith(";" + me.Id + ";" + opp.Id + "\n", Post("get_games.php", ("playerid_post", opp.Id)));
    }

    /// <summary>
    /// The same three checks run before and after Restart: the local game is still listed at turn
    /// 1, and a second one cannot be created.
    /// </summary>
    [Fact]
    public void OneLocalGameIsKeptBetweenStarts()
    {
        var me = NewUser();
        string[] check = { "show localGame", "click toggleCreateGameButton", "show createLocalGameButton" };
        string output = Play([.. LogIn(me.Name), "click toggleCreateGameButton", "click createLocalGameButton", "wait 1", .. check]);
        output += Restart(["wait 8", .. check]);
        InOrder(output, "localGame #GameButton", "turn text=\"Turn 1\"", "createLocalGameButton disabled",
            "localGame #GameButton", "turn text=\"Turn 1\"", "createLocalGameButton disabled");
    }

    /// <summary>
    /// The menu's game list is at x -13.7, so tapping -13.7,0 opens the first game. Squares sit one
    /// unit apart with Square (0, 0) at -5,-5, so -5,-3 is Square (0, 2) and -3,-2 is Square (2,
    /// 3). The first square tapped gets the grey piece and zooms the camera to -2.5,-0.3,-10.
    /// Square (0, 5) shares the first index with (0, 2) and shows red. The clear button at 7,-4
    /// sinks to z -0.3 and rises again. The two taps are then repeated, and 7,-2 sends the move,
    /// followed by an ad.
    /// </summary>
    [Fact]
    public void PlayATurnOnlineThenGoBack()
    {
        var me = NewUser();
        var opp = NewUser();
        int game = NewGame(me.Id, opp.Id);
        string output = Play([.. LogIn(me.Name), "tap -13.7 0", "wait 1.5", "show usernameText", "show mainCamera",
            "tap 0 0", "wait 0.1", "tap -5 -3", "wait 1.2", "show mainCamera", "show board", "tap -5 0", "wait 0.6", "show sendModel",
            "tap -3 -2", "wait 0.6", "show clearModel", "tap 7 -4", "wait 1", "show clearModel",
            "tap -5 -3", "wait 1.2", "tap -3 -2", "wait 0.6", "tap 7 -2", "wait 1.5",
            "click backButton", "wait 3", "show mainCamera", "show theirTurnGames"]);
        InOrder(output, "usernameText text=\"" + opp.Name + "\"", "mainCamera #MainCamera @0,0,-20",
            "mainCamera #MainCamera @-2.5,-0.3,-10", "Square (0, 2) #Board @-5,-3,0 mat=darkMat color=green",
            "Square (0, 5) #Board @-5,0,0 mat=lightMat color=red", "sendModelFace #SendButton @7,-2,0",
            "clearModelFace #ClearButton @7,-4,-0.3", "clearModelFace #ClearButton @7,-4,0", "ad shown",
            "mainCamera #MainCamera @-13.7,0,-20", "GameButton @-13.7,-2.3,0", "opponent text=\"" + opp.Name + "\"",
            "turn text=\"Turn 2\"");
        // The server now holds White to move, with only the grey piece and Black's piece on the
        // board.
        Assert.Equal(State('W', (0, 2, 'G'), (2, 3, 'B')), Game(game));
    }

    /// <summary>
    /// The opponent, as black, has already won with one piece and four greys along the top row.
    /// Opening the game marks those five squares green and leaves the next square white. Tapping
    /// 7,4 starts a rematch, and the profile window then shows one loss.
    /// </summary>
    [Fact]
    public void LoserOpensTheEndedGameThenRematchesAndSeesTheStats()
    {
        var me = NewUser();
        var opp = NewUser();
        NewGame(opp.Id, me.Id, State('W', (0, 0, 'B'), (0, 1, 'G'), (0, 2, 'G'), (0, 3, 'G'), (0, 4, 'G')));
        string output = Play([.. LogIn(me.Name), "tap -13.7 0", "wait 7", "show board", "tap 7 4", "wait 4",
            "click profileButton", "wait 0.1", "show profileWindow"]);
        InOrder(output, "Square (0, 0) #Board @-5,-5,0 mat=darkMat color=green", "Square (0, 4) #Board @-5,-1,0 mat=darkMat color=green",
            "Square (0, 5)", "color=white", "stats text=\"Wins: 0\\nLosses: 1\\nDraws: 0\"");
        // get_stats.php answers wins;losses;draws and counts only games given a result through
        // end_game.php. So these numbers show that opening the ended game reported the result.
        Assert.Equal(("0;1;0", "1;0;0"), (Post("get_stats.php", ("id_post", me.Id)), Post("get_stats.php", ("id_post", opp.Id))));
        // The newest game keeps the opponent as black and me as white.
        Assert.EndsWith(";" + opp.Id + ";" + me.Id + "\n", Post("get_games.php", ("playerid_post", me.Id)));
    }

    /// <summary>
    /// Tapping 7,1 in the game opens the resign window. No closes it, so the second show finds no
    /// active window; Yes resigns, which puts "R" first in the server's state.
    /// </summary>
    [Fact]
    public void ResignAsksFirst()
    {
        var me = NewUser();
        var opp = NewUser();
        int game = NewGame(me.Id, opp.Id);
        string output = Play([.. LogIn(me.Name), "tap -13.7 0", "wait 1.5", "tap 7 1", "show resignWindow", "click noResignButton",
            "wait 0.5", "show resignWindow", "tap 7 1", "click yesResignButton", "wait 3"]);
        // yesResignButton comes from the first show, then the line show prints once the window is
        // closed.
        InOrder(output, "yesResignButton", "no active object resignWindow");
        Assert.StartsWith("R", Game(game));
        // The other player's opening of the game reports them as the winner.
        Play([.. LogIn(opp.Name), "tap -13.7 0", "wait 6"]);
        Assert.Equal(("0;1;0", "1;0;0"), (Post("get_stats.php", ("id_post", me.Id)), Post("get_stats.php", ("id_post", opp.Id))));
    }

    /// <summary>
    /// One message from the opponent is seeded on the server, and the first click on send is made
    /// with an empty field.
    /// </summary>
    [Fact]
    public void ChatListsBothPlayersMessagesButNoEmptyOne()
    {
        var me = NewUser();
        var opp = NewUser();
        int game = NewGame(me.Id, opp.Id);
        Post("send_message.php", ("gameid_post", game), ("playerid_post", opp.Id), ("message_post", "good luck"));
        string output = Play([.. LogIn(me.Name), "tap -13.7 0", "wait 1.5", "tap 7 2.5", "wait 0.5", "click sendChatButton",
            "type chatField thanks", "click sendChatButton", "wait 0.5", "show chatWindow", "click closeChatButton", "show chatWindow"]);
        InOrder(output, "messagePrefab(Clone) text=\"good luck\"", "sprite=theirChatSprite", "messagePrefab(Clone) text=\"thanks\"",
            "sprite=myChatSprite",
            "no active object chatWindow");
        // The server holds exactly the two messages, so the empty send posted nothing.
        Assert.Equal(opp.Id + ":good luck\n" + me.Id + ":thanks\n", Post("get_messages.php", ("gameid_post", game)));
    }

    /// <summary>
    /// Walks the rules pages, the remove-ads window and the sound and zoom toggles, then opens a
    /// local game with zoom switched off.
    /// </summary>
    [Fact]
    public void MenuWindowsAndSettings()
    {
        var me = NewUser();
        string output = Play([.. LogIn(me.Name), "click rulesButton", "click leftArrowButton", "show rulesWindow",
            "click rightArrowButton", "show rulesWindow", "click closeRulesButton",
            "click toggleRemoveAdsButton", "show removeAdsWindow", "click closeRemoveAdsButton", "show removeAdsWindow",
            "click soundButton", "show canvas", "click soundButton", "click zoomButton", "show canvas",
            "click toggleCreateGameButton", "click createLocalGameButton", "wait 1", "tap -13.7 0", "wait 1.5",
            "tap -5 -3", "wait 1.2", "show mainCamera"]);
        // The left arrow is inactive on the first rules page. With zoom off, tapping a square
        // leaves the camera at 0,0,-20, where PlayATurnOnlineThenGoBack sees it zoom to
        // -2.5,-0.3,-10.
        InOrder(output, "no active, interactable button leftArrowButton", "rulesText text=\"The objective", "rightArrowButton",
            "rulesText text=\"Players take turns", "leftArrowButton", "rightArrowButton", "removeAdsWindow", "no active object removeAdsWindow",
            "text=\"Sound: On\"", "text=\"Sound: Off\"", "text=\"Zoom: Off\"", "mainCamera #MainCamera @0,0,-20");
        // Both settings end at 0 in PlayerPrefs, and every AudioSource found is muted.
        Assert.Equal((0, 0), (PlayerPrefs.GetInt("sound"), PlayerPrefs.GetInt("zoom")));
        Assert.All(Object.FindObjectsOfType<AudioSource>(), s => Assert.True(s.mute));
    }

    /// <summary>
    /// Six open games fill the your-turn list so that it can scroll.
    /// </summary>
    [Fact]
    public void DragsScrollTheListAndPanTheZoomedCamera()
    {
        var me = NewUser();
        var opp = NewUser();
        for (int i = 0; i < 6; i++)
        {
            NewGame(me.Id, opp.Id);
        }
        // "drag -13.7 0 0 4" moves one finger 4 units up over the list. "tap 0 0 2" is a double
        // tap, passed to the game as a tap count of 2.
        string output = Play([.. LogIn(me.Name), "drag -13.7 0 0 4", "show yourTurnGames", "tap -13.7 1", "wait 1.5",
            "tap -5 -3", "wait 1.2", "drag 0 0 -5 0", "show mainCamera", "tap 0 0 2", "wait 1", "show mainCamera"]);
        // After the drag a game button sits at -13.7,1, where the next tap opens a game. The
        // sideways drag moves the zoomed camera to x -2.45, and the double tap brings back the
        // unzoomed 0,0,-20 view.
        InOrder(output, "gameDisplayPrefab(Clone) #GameButton @-13.7,1,0", "mainCamera #MainCamera @-2.45,-0.3,-10",
            "mainCamera #MainCamera @0,0,-20");
    }
}
