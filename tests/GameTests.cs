/*
 * Checks the rules, click mapping, animation timing and both brains on hand-built boards. Each
 * board from Board holds White at (0,0) plus the listed squares, where square i is (i % 7, i / 7).
 */
using System.Drawing;
using Ataxx;
using Render;
using Xunit;

public unsafe class GameTests
{
    // A 7x7 board holding only the given pieces.
    static AtaxxGame Board(SquareType color, params int[] squares)
    {
        // NewGame is called here only for its buffer, and every square is then cleared.
        AtaxxGame game = new AtaxxGame();
        AtaxxGame.NewGame(&game);
        for (int i = 0; i < 49; i++)
        {
            Module1.SetSquare(&game, i % 7, i / 7, SquareType.Empty);
        }
        Module1.SetSquare(&game, 0, 0, SquareType.White);
        foreach (int square in squares)
        {
            Module1.SetSquare(&game, square % 7, square / 7, color);
        }
        return game;
    }

    static Move Step(int srcX, int srcY, int dstX, int dstY)
    {
        return new Move { srcX = srcX, srcY = srcY, dstX = dstX, dstY = dstY };
    }

    [Fact]
    public void CloneAndJumpTurnTheNeighbours()
    {
        // Yellow sits at (2,2), (2,3) and (3,3). The clone to (1,1) turns (2,2), giving White 3
        // pieces. The jump to (3,2) turns the other two and empties (1,1).
        AtaxxGame game = Board(SquareType.Yellow, 16, 23, 24);
        Assert.True(AtaxxGame.Play(&game, SquareType.White, Step(0, 0, 1, 1)));
        Assert.Equal(SquareType.White, Module1.GetSquare(&game, 0, 0));
        Assert.Equal(3, AtaxxGame.Count(&game, SquareType.White));
        Assert.True(AtaxxGame.Play(&game, SquareType.White, Step(1, 1, 3, 2)));
        Assert.Equal(SquareType.Empty, Module1.GetSquare(&game, 1, 1));
        Assert.Equal(0, AtaxxGame.Count(&game, SquareType.Yellow));
    }

    [Fact]
    public void RefusedMovesLeaveTheBoard()
    {
        AtaxxGame game = Board(SquareType.Yellow, 8);
        // The four refusals are a three-square jump, an occupied target, a Yellow source and an
        // off-board target.
        foreach (Move move in new[] { Step(0, 0, 3, 0), Step(0, 0, 1, 1), Step(1, 1, 2, 1), Step(0, 0, -1, 0) })
        {
            Assert.False(AtaxxGame.Play(&game, SquareType.White, move));
        }
        Assert.Equal(1, AtaxxGame.Count(&game, SquareType.White));
        Assert.Equal(1, AtaxxGame.Count(&game, SquareType.Yellow));
    }

    [Fact]
    public void ClicksMapToSquares()
    {
        AtaxxGame game = Board(SquareType.Yellow);
        int x = 130, y = 419;
        // With 60-pixel cells, 130 and 419 fall in column 2 and row 6. The values 430 and -1 lie
        // outside the board.
        Assert.True(Module1.MapPointToSquare(&game, 420, 420, &x, &y));
        Assert.Equal(2, x);
        Assert.Equal(6, y);
        x = 430;
        Assert.False(Module1.MapPointToSquare(&game, 420, 420, &x, &y));
        x = -1;
        Assert.False(Module1.MapPointToSquare(&game, 420, 420, &x, &y));
    }

    [Fact]
    public void PiecesAreDoneOnceTheirStepsAreDrawn()
    {
        AnimationManager animations = new AnimationManager();
        animations.AddAnimation(new AnimationManager.Animation { message_ = "Draw", steps_ = 9 });
        animations.AddAnimation(new AnimationManager.Animation { steps_ = 3 });
        Graphics graphics = Graphics.FromImage(new Bitmap(60, 60));
        // The piece's 3 steps finish after three frames while the message still has steps left, so
        // messages do not hold back PiecesDone.
        for (int frame = 0; frame < 3; frame++)
        {
            Assert.False(animations.PiecesDone());
            animations.Draw(graphics, 10);
        }
        Assert.True(animations.PiecesDone());
    }

    [Fact]
    public void BrainOneTakesTheMostPiecesOrPasses()
    {
        AtaxxGame game = Board(SquareType.Yellow, 17, 23, 24);
        fixed (BrainOne* one = &Module1.BrainOneInstance)
        {
            // Of the eight moves from (0,0), each counted as one node, only the jump to (2,2)
            // turns (3,2), (2,3) and (3,3), leaving White with 4 pieces.
            Assert.Equal(Step(0, 0, 2, 2), Brain.Think(&one->brain, &game, SquareType.White));
            Assert.Equal(8, Module1.NodeCounter);
            Module1.SetSquare(&game, 0, 0, SquareType.Yellow);
            // Once (0,0) turns Yellow, White has no pieces and the brain passes.
            Assert.Equal(-1, Brain.Think(&one->brain, &game, SquareType.White).srcX);
        }
    }

    [Fact]
    public void BrainTwoTakesAllOfYellow()
    {
        AtaxxGame game = Board(SquareType.Yellow, 10, 22);
        fixed (BrainTwo* two = &Module1.BrainTwoInstance)
        {
            two->brain.number = 2;
            // The jump to (2,2) turns both (3,1) and (1,3), leaving Yellow with no pieces.
            Assert.Equal(Step(0, 0, 2, 2), Brain.Think(&two->brain, &game, SquareType.White));
        }
    }

    [Fact]
    public void ApplyMoveMatchesTheGame()
    {
        // Bit 30 marks a move and bit 31 a jump. The low ten bits give targets (1,1) and (2,2),
        // and the zero source bits give (0,0).
        foreach (uint encoded in new[] { 0x40000021u, 0xC0000042u })
        {
            AtaxxGame game = Board(SquareType.Yellow, 9, 15);
            BrainTwo.BitBoard bits, played;
            uint move = encoded;
            Module1.LoadBoard(&bits, game.squares.first, 7, 7, SquareType.White);
            Module1.ApplyMove(&bits, &move);
            AtaxxGame.Play(&game, SquareType.White, Step(0, 0, (int)(move >> 5) & 31, (int)move & 31));
            // The played board is loaded with Yellow to move, so ApplyMove must hand over the turn
            // as well as move the pieces.
            Module1.LoadBoard(&played, game.squares.first, 7, 7, SquareType.Yellow);
            Assert.True(new BrainTwo.BitBoardHashCompare().Equals(bits, played));
        }
    }
}
