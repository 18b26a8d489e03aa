/*
 * Checks Game's rules on hand-built positions: win detection with grey pieces, draws, move
 * validity, turn switching and the round trip through the state string. Positions come from With,
 * which fills a board with NONE cells, places the given pieces and loads the result through
 * UpdateBoard. Most tests therefore also rest on the state format: one turn character followed by
 * the cells. The last test checks the email pattern on a Login component created on a bare
 * GameObject.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules that play rests on, through Game's public calls.
public class RulesTests
{
    // A game with the given pieces, from a state string as the server keeps it.
    private static Game With(char turn, params (int Row, int Col, char Piece)[] pieces)
    {
        char[] cells = Enumerable.Repeat(Game.NONE, Game.BOARD_SIZE).ToArray();
        foreach (var p in pieces)
        {
            cells[Game.GetPositionFromRowAndCol(p.Row, p.Col)] = p.Piece;
        }
        Game game = new Game();
        // The state is the turn character followed by one character per cell, BOARD_SIZE cells in
        // all.
        game.UpdateBoard(turn + new string(cells));
        return game;
    }

    [Fact]
    public void FiveInARowWinsWithGreyCountingForBoth()
    {
        Game line = With('W', (0, 0, 'B'), (0, 1, 'G'), (0, 2, 'G'), (0, 3, 'G'), (0, 4, 'G'));
        Assert.True(line.GameOver());
        Assert.Equal('B', line.GetWinningPlayer());
        // WinningSequence lists board positions. The expected values fit row × 11 + col: (0, 4) is
        // 4 and (5, 5) is 60.
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, line.WinningSequence);

        // Two white pieces joined by greys still make five for White.
        Game diagonal = With('B', (1, 1, 'G'), (2, 2, 'W'), (3, 3, 'G'), (4, 4, 'G'), (5, 5, 'W'));
        Assert.Equal('W', diagonal.GetWinningPlayer());
        Assert.Equal(new[] { 12, 24, 36, 48, 60 }, diagonal.WinningSequence);
    }

    [Fact]
    public void FiveGreysWinForNobody()
    {
        Game greys = With('B', (0, 0, 'G'), (0, 1, 'G'), (0, 2, 'G'), (0, 3, 'G'), (0, 4, 'G'));
        Assert.False(greys.GameOver());
        Assert.Equal(Game.NONE, greys.GetWinningPlayer());
    }

    [Fact]
    public void FullBoardWithNoFiveIsADraw()
    {
        // (col + 2 × row) % 4 < 2 gives rows of BBWWBBWW…, each row shifted by two. Columns
        // alternate B and W, and both diagonals run in pairs (the values step by 3 or by 1 mod 4).
        // No line reaches five, so the full board can only be a draw.
        var pieces = from row in Enumerable.Range(0, Game.NUM_ROWS)
                     from col in Enumerable.Range(0, Game.NUM_COLS)
                     select (row, col, (col + 2 * row) % 4 < 2 ? 'B' : 'W');
        Game full = With('B', pieces.ToArray());
        Assert.True(full.GameOver());
        // A draw is reported as GREY.
        Assert.Equal(Game.GREY, full.GetWinningPlayer());
    }

    [Theory]
    [InlineData(3, 3, 3, 7, false)] // same row
    [InlineData(3, 3, 7, 3, false)] // same column
    [InlineData(3, 3, 6, 6, false)] // diagonal
    [InlineData(3, 3, 6, 0, false)] // anti-diagonal
    [InlineData(0, 0, 2, 4, false)] // grey on an occupied square
    [InlineData(3, 3, 1, 2, false)] // colour on the other colour
    [InlineData(2, 3, 0, 0, true)] // colour on a grey square
    public void IsValidMoveKeepsThePiecesApart(int row1, int col1, int row2, int col2, bool valid)
    {
        Game game = new Game();
        // Every case runs after Black's opening move, grey on (0, 0) and black on (1, 2), so White
        // is to move. The first square is where grey goes, the second where the colour goes.
        game.MakeMove(0, 0, 1, 2);
        Assert.Equal(valid, game.IsValidMove(row1, col1, row2, col2));
    }

    [Fact]
    public void MakeMoveSwitchesTheTurnOnlyForAValidMoveWhileTheGameGoesOn()
    {
        Game game = new Game();
        game.MakeMove(0, 0, 1, 2);
        Assert.Equal(Game.WHITE, game.TurnPlayer);
        Assert.Equal(Game.GREY, game.GetPiece(0, 0));
        Assert.Equal(Game.BLACK, game.GetPiece(1, 2));
        string before = game.ToString();
        // A move along one row is rejected, so the state string, turn included, is unchanged.
        game.MakeMove(3, 3, 3, 7);
        Assert.Equal(before, game.ToString());

        Game won = With('W', (0, 0, 'B'), (0, 1, 'G'), (0, 2, 'G'), (0, 3, 'G'), (0, 4, 'G'));
        before = won.ToString();
        // The won position ignores even a move between two empty squares that share no line.
        won.MakeMove(5, 0, 7, 1);
        Assert.Equal(before, won.ToString());
    }

    [Fact]
    public void StateStringGivesBackTheSameGame()
    {
        Game game = new Game();
        game.MakeMove(0, 0, 1, 2);
        game.MakeMove(2, 3, 0, 0);
        Game copy = new Game();
        copy.UpdateBoard(game.ToString());
        Assert.Equal(game.ToString(), copy.ToString());
        // copy is a fresh Game, so the count of two is derived from the loaded state string.
        Assert.Equal(2, copy.GetTurnCount());

        // White resigns: Black wins, also when the state is read back.
        game.MakeMove(4, 4, 5, 7);
        game.Resign();
        Assert.Equal(Game.BLACK, game.GetWinningPlayer());
        Assert.StartsWith("R", game.ToString());
        copy = new Game();
        copy.UpdateBoard(game.ToString());
        Assert.True(copy.Resigned);
        Assert.True(copy.GameOver());
        Assert.Equal(Game.BLACK, copy.GetWinningPlayer());
    }

    [Fact]
    public void IsValidEmailChecksThePattern()
    {
        // An address without a dot after the @ fails the pattern.
        Login login = new GameObject("login", typeof(Login)).GetComponent<Login>();
        Assert.True(login.IsValidEmail("player@quint.example.com"));
        Assert.False(login.IsValidEmail("player@quint"));
    }
}
