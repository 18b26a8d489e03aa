using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the start joins it, driven by typed commands, against the server stand-in on a loopback port.
public static class Scene
{
    /// <summary>
    /// One server serves the whole run. Accounts and games pile up across tests.
    /// </summary>
    private static readonly HttpClient server = Start();
    private static int users;

    private static HttpClient Start()
    {
        // Port 0 lets the system pick a free port; app.Urls then holds the real one.
        var app = GameServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        app.Start();
        HttpClient.DefaultProxy = new WebProxy(app.Urls.First());
        return new HttpClient();
    }

    // The server's answer to a script, as the game would get it.
    public static string Post(string script, params (string, object)[] fields)
    {
        var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2.ToString())));
        return server.PostAsync("http://game-server.example/php/" + script, form).Result.Content.ReadAsStringAsync().Result;
    }

    // A new account with password "pw"; its name and id.
    public static (string Name, int Id) NewUser()
    {
        // The counter keeps names unique in the run, as the server refuses a taken name.
        string name = "player" + ++users;
        Post("login.php", ("action_post", "Register"), ("username_post", name), ("password_post", "pw"), ("email_post", name + "@quint.example.com"));
        return (name, int.Parse(Post("check_username.php", ("username_post", name))));
    }

    // A game between two accounts, in a given state; its id.
    public static int NewGame(int black, int white, string state = null)
    {
        int game = int.Parse(Post("create_game.php", ("blackplayerid_post", black), ("whiteplayerid_post", white)));
        if (state != null)
        {
            Post("send_move.php", ("gameid_post", game), ("gamestate_post", state));
        }
        return game;
    }

    // A state string: the turn, then the board with the given pieces.
    public static string State(char turn, params (int Row, int Col, char Piece)[] pieces)
    {
        // The board is 11 by 11, with index row * 11 + col. Cell 60 is (5, 5), where a new game
        // has White's centre piece.
        char[] cells = Enumerable.Repeat('.', 121).ToArray();
        cells[60] = 'W';
        foreach (var p in pieces)
        {
            cells[p.Row * 11 + p.Col] = p.Piece;
        }
        return turn + new string(cells);
    }

    public static string[] LogIn(string name)
    {
        return new[] { "type loginUsername " + name, "type loginPassword pw", "click loginButton", "wait 8" };
    }

    // Starts the game with no saved settings and plays the commands; what it printed.
    public static string Play(params string[] commands)
    {
        // Every saved key is removed, so each Play starts as a first launch.
        foreach (string key in new[] { "username", "password", "id", "sound", "zoom", "local", "localgamestate", "ads" })
        {
            PlayerPrefs.DeleteKey(key);
        }
        return Restart(commands);
    }

    // Starts the game again, keeping the saved settings.
    public static string Restart(params string[] commands)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Join("\n", commands)));
        try
        {
            MainScene.Main(new string[0]);
        }
        finally
        {
            // Restored even when the game throws, so later tests still print to the real console.
            Console.SetOut(console);
        }
        // Printing "exception:" fails the test, even when the run went on.
        Assert.DoesNotContain("exception:", output.ToString());
        return output.ToString();
    }
}
