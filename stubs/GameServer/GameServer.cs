// Stand-in for the game's PHP server: the scripts' endpoints, answered by the script's name, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class GameServer
{
    private class User
    {
        public int Id;
        public string Name;
        public string Password;
        public string Email;
    }

    private class Game
    {
        public int Id;
        public int Black;
        public int White;
        public string State;
        // 1 black won, 2 white won, 0 draw; null while it goes on.
        public int? Result;
    }

    private static readonly List<User> users = new List<User>();
    private static readonly List<Game> games = new List<Game>();
    private static readonly List<(int Game, int Player, string Text)> messages = new List<(int, int, string)>();

    // The state of a new Game: black to move, white's piece in the centre.
    private static readonly string newGameState = "B" + new string('.', 60) + "W" + new string('.', 60);

    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    // Listens where --urls says.
    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();
        app.MapPost("/{**path}", async (HttpContext context) =>
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            lock (users)
            {
                return Answer(Path.GetFileName(context.Request.Path.Value), name => form[name].ToString());
            }
        });
        return app;
    }

    private static string Answer(string script, Func<string, string> field)
    {
        int Number(string name) => int.TryParse(field(name), out int n) ? n : -1;
        Game game = games.FirstOrDefault(g => g.Id == Number("gameid_post"));
        switch (script)
        {
            case "login.php":
                string name = field("username_post");
                string password = field("password_post");
                User user = users.FirstOrDefault(u => u.Name == name);
                if (field("action_post") == "Login")
                {
                    return user != null && user.Password == password ? user.Id.ToString() : "Wrong username or password";
                }
                if (name == "" || password == "" || field("email_post") == "")
                {
                    return "Fill in every field";
                }
                if (user != null)
                {
                    return "Username taken";
                }
                users.Add(new User { Id = users.Count + 1, Name = name, Password = password, Email = field("email_post") });
                return "Registered";
            case "check_username.php":
                return users.FirstOrDefault(u => u.Name == field("username_post"))?.Id.ToString() ?? "No such user";
            case "get_username.php":
                return users.FirstOrDefault(u => u.Id == Number("id_post"))?.Name ?? "";
            case "create_game.php":
                game = new Game { Id = games.Count + 1, Black = Number("blackplayerid_post"), White = Number("whiteplayerid_post"), State = newGameState };
                games.Add(game);
                return game.Id.ToString();
            case "get_games.php":
                int player = Number("playerid_post");
                return string.Concat(games.Where(g => g.Result == null && (g.Black == player || g.White == player))
                    .Select(g => g.Id + ";" + g.Black + ";" + g.White + "\n"));
            case "get_turn.php":
                return game?.State ?? "";
            case "send_move.php":
                if (game != null)
                {
                    game.State = field("gamestate_post");
                }
                return "";
            case "send_message.php":
                messages.Add((Number("gameid_post"), Number("playerid_post"), field("message_post")));
                return "";
            case "get_messages.php":
                return string.Concat(messages.Where(m => m.Game == Number("gameid_post")).Select(m => m.Player + ":" + m.Text + "\n"));
            case "end_game.php":
                if (game != null)
                {
                    game.Result = Number("result_post");
                }
                return "";
            case "get_stats.php":
                int id = Number("id_post");
                List<Game> ended = games.Where(g => g.Result != null && (g.Black == id || g.White == id)).ToList();
                int wins = ended.Count(g => g.Result == (g.Black == id ? 1 : 2));
                int draws = ended.Count(g => g.Result == 0);
                return wins + ";" + (ended.Count - wins - draws) + ";" + draws;
            default:
                return "No such script";
        }
    }
}
