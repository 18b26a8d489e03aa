using UnityEngine;
using UnityEngine.UI;

// Represents the game of Quint.
public class Game 
{
	// Dimensions of the board.
	public static readonly int NUM_ROWS = 11;
	public static readonly int NUM_COLS = 11;
	// Defines a winning condition.
	public static readonly int NUM_TO_WIN = 5;
	// The max number of pieces that can be on the board.
	public static readonly int BOARD_SIZE = NUM_ROWS * NUM_COLS;

	// Char values of pieces.
	public static readonly char BLACK = 'B';
	public static readonly char WHITE = 'W';
	public static readonly char GREY = 'G';
	public static readonly char NONE = '.';
	// RESIGN event.
	public static readonly char RESIGN = 'R';

	// All the characters that make up a game object.
	private char[,] board;
	private char startingSquare;

	// Represents a turn: the grey placement and the color placement.
	[System.Serializable]
	public struct Turn
	{
		public Square GreyMove;
		public Square ColorMove;
	}

	// Initializes a new instance of the <see cref="Game"/> class.
	public Game()
	{
		InitializeBoard();
		TurnPlayer = BLACK;
		Resigned = false;
	}

	// Gets the turn player (B or W).
	public char TurnPlayer { get; private set; }
	// Gets the winning sequence.
	public int[] WinningSequence { get; private set; }
	// Gets whether or not if a player has resigned.
	public bool Resigned { get; private set; }
	// Resigns for the person whos turn it is.
	public void Resign()
	{
		Resigned = true;
		TurnPlayer = GetOpponent(TurnPlayer);
	}

	// Returns the char at the position.
	public char GetPiece(int row, int col)
	{
		// No bounds check; indices outside 0..10 throw.
		return board[row, col];
	}

	// Converts the player type to a string.
	public static string PlayerToString(char turnPlayer)
	{
		if (turnPlayer == BLACK)
		{
			return "Black";
		}
		else if (turnPlayer == WHITE)
		{
			return "White";
		}
		// Any char other than B or W, including GREY and NONE, gives null.
		return null;
	}

	// Initializes the 2D array that holds all the color squares.
	private void InitializeBoard()
	{
		board = new char[NUM_ROWS, NUM_COLS];
		for (int row = 0; row < NUM_ROWS; row++)
		{
			for (int col = 0; col < NUM_COLS; col++)
			{
				board[row, col] = NONE;
			}
		}
		int middleRow = NUM_ROWS / 2;
		int middleCol = NUM_COLS / 2;
		// The centre (5,5) starts as White, so Black moves first.
		board[middleRow, middleCol] = WHITE;
	}

	// Makes the move if it is valid.
	public void MakeMove(int row1, int col1, int row2, int col2)
	{
		// An invalid move, or any move after the game is over, is ignored and the turn does not
		// change.
		if (IsValidMove(row1, col1, row2, col2) && !GameOver())
		{
			board[row1, col1] = GREY;
			board[row2, col2] = TurnPlayer;
			SwitchTurns();
		}
	}

	public void MakeMove(Turn turn)
	{
		if (IsValidMove(turn) && !GameOver())
		{
			board[turn.GreyMove.Row, turn.GreyMove.Column] = GREY;
			board[turn.ColorMove.Row, turn.ColorMove.Column] = TurnPlayer;
			SwitchTurns();
		}
	}

	// Returns TRUE if the game is over.
	public bool GameOver()
	{
		return Resigned || BoardFilled() || CheckForWinner() != NONE;
	}

	// Returns the winning player.
	public char GetWinningPlayer()
	{
		// Resign already passed the turn, so TurnPlayer is the winner here.
		if (Resigned)
		{
			return TurnPlayer;
		}

		if (BoardFilled() && CheckForWinner() == NONE)
		{
			// GREY means a full board with no five in a row. NONE is returned while the game is
			// still going.
			return GREY;
		}	
		return CheckForWinner();
	}

	// Returns the player that has reached a winning board configuration, or NONE.
	private char CheckForWinner()
	{
		char winningPlayer = NONE;
		for (int row = 0; row < NUM_ROWS; row++)
		{
			for (int col = 0; col < NUM_COLS; col++)
			{
				// Each direction is checked from every square, so each line is found from both
				// ends.
				if (WinningSequenceBegins(row, col))
				{
					winningPlayer = startingSquare;
					// The opponent of TurnPlayer is the player who just moved, since SwitchTurns
					// runs after the pieces are placed. Their line wins at once, even if the other
					// colour also has one.
					if (winningPlayer == GetOpponent(TurnPlayer))
					{
						return winningPlayer;
					}
				}
			}
		}
		return winningPlayer;
	}

	// Checks all directions to find if there is 5 in a row.
	private bool WinningSequenceBegins(int row, int col)
	{
		return FiveInARowFound(row, col, 0, 1) ||
			FiveInARowFound(row, col, 1, 0) ||
			FiveInARowFound(row, col, 0, -1) ||
			FiveInARowFound(row, col, -1, 0) ||
			FiveInARowFound(row, col, +1, +1) ||
			FiveInARowFound(row, col, -1, -1) ||
			FiveInARowFound(row, col, 1, -1) ||
			FiveInARowFound(row, col, -1, 1);
	}

	// Checks if there is 5 in a row in the given direction based on the rowDelta and columnDelta.
	private bool FiveInARowFound(int row, int col, int rowDelta, int colDelta)
	{
		// Board positions along the line, as row * NUM_COLS + col; e.g. row 2, col 3 gives 25.
		// Only published to WinningSequence on success.
		int[] winningSequence = new int[NUM_TO_WIN];
		startingSquare = board[row, col];
		// startingSquare is set before the empty check because CheckForWinner reads it after a
		// match to learn the colour of the line.
		if (IsEmptySpace(row, col))
		{
			return false;
		}
		bool match = false;
		for (int i = 0; i < NUM_TO_WIN; i++)
		{
			// Grey counts for either colour. A line that starts on grey takes its colour from the
			// first black or white square; until then greys are only recorded.
			if (IsValidPlacement(row + i * rowDelta, col + i * colDelta) && !match && startingSquare == GREY)
			{
				switch (board[row + i * rowDelta, col + i * colDelta])
				{
					// BLACK
					case 'B':
						winningSequence[i] = (row + i * rowDelta) * NUM_COLS + col + i * colDelta;
						startingSquare = BLACK;
						match = true;
						break;
					// WHITE
					case 'W':
						winningSequence[i] = (row + i * rowDelta) * NUM_COLS + col + i * colDelta;
						startingSquare = WHITE;
						match = true;
						break;
					// GREY
					case 'G':
						winningSequence[i] = (row + i * rowDelta) * NUM_COLS + col + i * colDelta;
						break;
					// An empty square breaks the line.
					default:
						return false;		
				}
			}
			else if (IsValidPlacement(row + i * rowDelta, col + i * colDelta))
			{
				// Once the colour is known, every later square must be that colour or grey.
				if (board[row + i * rowDelta, col + i * colDelta] != startingSquare && board[row + i * rowDelta, col + i * colDelta] != GREY)
				{
					return false;
				}
				match = true;
				winningSequence[i] = (row + i * rowDelta) * NUM_COLS + col + i * colDelta;
			}
			else
			{
				// The line runs off the board, so no five fit from this start.
				return false;
			}
		}
		// match stays false for five greys, so an all-grey line never wins.
		if (match == true)
		{
			WinningSequence = winningSequence;
			return true;
		}
		return false;
	}

	// Returns TRUE if the board is completely full.
	private bool BoardFilled()
	{
		for (int row = 0; row < NUM_ROWS; row++)
		{
			for (int col = 0; col < NUM_COLS; col++)
			{
				if (board[row, col] == NONE)
				{
					return false;
				}
			}
		}
		return true;
	}

	// Makes sure that the placements are correct.
	// 1. Both placements are valid in terms of the board size.
	// 2. The first placement is empty; the second is empty or grey.
	// 3. Spaces are not aligned horizontally, vertically, or diagonally.
	public bool IsValidMove(int row1, int col1, int row2, int col2)
	{
		return IsValidPlacement(row1, col1) && IsValidPlacement(row2, col2) &&
					 IsValidSpaces(row1, col1, row2, col2) && IsValidAlignment(row1, col1, row2, col2);
	}

	// Turn object version of IsValidMove.
	public bool IsValidMove(Turn turn)
	{
		return IsValidPlacement(turn.GreyMove.Row, turn.GreyMove.Column) && IsValidPlacement(turn.ColorMove.Row, turn.ColorMove.Column) &&
					 IsValidSpaces(turn) && IsValidAlignment(turn);
	}

	// Checks that the squares are not aligned.
	private bool IsValidAlignment(int row1, int col1, int row2, int col2)
	{
		int rowDifference = row1 - row2;
		int colDifference = col1 - col2;
		// Rejects the same row, the same column and both diagonals. e.g. (2,3) and (4,5) differ by
		// (-2,-2) and fail. The same square twice also fails.
		return (row1 != row2) && (col1 != col2) && (rowDifference != colDifference) && (-1 * rowDifference != colDifference);
	}

	// IsValidAlignment() using the Turn struct.
	private bool IsValidAlignment(Turn turn)
	{
		int rowDifference = turn.GreyMove.Row - turn.ColorMove.Row;
		int colDifference = turn.GreyMove.Column - turn.ColorMove.Column;
		return (turn.GreyMove.Row != turn.ColorMove.Row) && (turn.GreyMove.Column != turn.ColorMove.Column) 
					 && (rowDifference != colDifference) && (-1 * rowDifference != colDifference);
	}

	// Checks if the squares are usable; empty or already placed grey.
	private bool IsValidSpaces(int row1, int col1, int row2, int col2)
	{
		// Grey goes only on an empty square. The colour may also cover a grey already on the
		// board.
		return IsEmptySpace(row1, col1) && (IsEmptySpace(row2, col2) || IsGreySpace(row2, col2));
	}

	// Checks the Turn struct for invalid/used spaces.
	private bool IsValidSpaces(Turn turn)
	{
		return IsEmptySpace(turn.GreyMove.Row, turn.GreyMove.Column) && 
			(IsEmptySpace(turn.ColorMove.Row, turn.ColorMove.Column) || IsGreySpace(turn.ColorMove.Row, turn.ColorMove.Column));
	}

	// Returns TRUE is the BOARD space is empty.
	public bool IsEmptySpace(int row, int col)
	{
		return board[row, col] == NONE;
	}

	// Square wrapper for IsEmptySpace()
	public bool IsEmptySpace(Square square)
	{
		return board[square.Row, square.Column] == NONE;
	}

	// Returns TRUE if the BOARD space is grey.
	public bool IsGreySpace(int row, int col)
	{
		return board[row, col] == GREY;
	}

	// Square wrapper for IsGreySpace()
	public bool IsGreySpace(Square square)
	{
		return board[square.Row, square.Column] == GREY;
	}

	// Returns whether or row and col is within the boards bounds.
	private bool IsValidPlacement(int row, int col)
	{
		return row >= 0 && row < NUM_ROWS && col >= 0 && col < NUM_COLS;
	}

	// Square wrapper for IsValidPlacement()
	private bool IsValidPlacement(Square square)
	{
		return square.Row >= 0 && square.Row < NUM_ROWS && square.Column >= 0 && square.Column < NUM_COLS;
	}

	// Switches the turn over to the other player.
	private void SwitchTurns()
	{
		TurnPlayer = GetOpponent(TurnPlayer);
	}

	// Returns the other player.
	private char GetOpponent(char turnPlayer)
	{
		// Any value other than BLACK, including GREY, maps to BLACK.
		return turnPlayer == BLACK ? WHITE : BLACK;
	}

	// Returns a string representation of the board game object.
	public override string ToString()
	{
		// Layout is one char (turn player, or R after a resign) followed by the 121 cells row by
		// row, 122 chars in all. UpdateBoard reads the same layout.
		string resultString = Resigned ? System.String.Empty + RESIGN : System.String.Empty + TurnPlayer;
		for (int row = 0; row < NUM_ROWS; row++)
		{
			string results = System.String.Empty;
			for (int col = 0; col < NUM_COLS; col++)
			{
				results += board[row, col];
			}
			resultString += results;
		}
		return resultString;
	}

	// Returns the row number of the position.
	public static int GetRowFromPosition(int position)
	{
		// With 11 columns, position 25 gives row 2 and column 3.
		return position / NUM_ROWS;
	}

	// Return the column number of the position.
	public static int GetColFromPosition(int position)
	{
		return position % NUM_ROWS;
	}

	public static int GetPositionFromRowAndCol(int row, int col)
	{
		return row * NUM_ROWS + col;
	}

	// Updates the board from the send/recieve gamestate.
	public void UpdateBoard(string gamestate)
	{
		if (gamestate[0] == RESIGN)
		{
			// The one who resigned had the turn: Black while Black has one piece fewer than White.
			TurnPlayer = gamestate.Split(BLACK).Length < gamestate.Split(WHITE).Length ? BLACK : WHITE;
			Resign();
		}
		else
		{
			TurnPlayer = gamestate[0];
		}
		// gamestate must hold at least BOARD_SIZE + 1 chars, or indexing throws.
		for (int i = 1; i < BOARD_SIZE + 1; i++)
		{
			board[GetRowFromPosition(i - 1), GetColFromPosition(i - 1)] = gamestate[i];
		}
	}

	// Returns the total amount of turns taken.
	public int GetTurnCount()
	{
		int turnCount = 0;
		for (int row = 0; row < NUM_ROWS; row++)
		{
			for (int col = 0; col < NUM_COLS; col++)
			{
				if (board[row, col] == BLACK || board[row, col] == WHITE)
				{
					turnCount++;
				}
			}
		}
		// The preset centre White piece is not a turn and is subtracted.
		return Resigned ? turnCount : turnCount - 1;
	}
}
