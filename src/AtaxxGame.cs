/*
 * Holds the 7x7 board and the Ataxx rules. NewGame sets the start position, Step judges a move,
 * and Play applies the move and turns the neighbouring pieces. Moves and Count serve both brains
 * and the window. Brain routes a turn to one of two search routines and reads the chosen move back
 * from static fields.
 */
using System;
using System.Collections.Generic;

namespace Ataxx;

internal enum SquareType { Empty, White, Yellow, Blocked }

// The part both brains begin with; number 2 tells Brain Two from Brain One.
internal unsafe struct Brain
{
    internal int number;

    /// <summary>
    /// The cast to BrainOne* is valid only because brain is BrainOne's first field. The result is
    /// read from a Module1 field, not returned by the search.
    /// </summary>
    internal static Render.Move Think(Brain* brain, AtaxxGame* game, SquareType color)
    {
        if (brain->number == 2)
        {
            BrainTwo.Think(game, color);
            return Module1.BrainTwoMove;
        }
        BrainOne.Think((BrainOne*)brain, game, color);
        return Module1.BrainOneMove;
    }
}

internal unsafe struct AtaxxGame
{
    internal int width;
    internal int height;
    internal std.vector squares;

    internal static void NewGame(AtaxxGame* game)
    {
        game->width = 7;
        game->height = 7;
        // The buffer is kept across games, so only the first call allocates it.
        if (game->squares.first == null)
        {
            std.vector.Allocate(&game->squares, 49);
        }
        for (int i = 0; i < 49; i++)
        {
            // Index i maps to (i % 7, i / 7). Squares 0 and 48, at top-left and bottom-right, get
            // Yellow; squares 6 and 42, the other two corners, get White.
            Module1.SetSquare(game, i % 7, i / 7, i == 0 || i == 48 ? SquareType.Yellow : i == 6 || i == 42 ? SquareType.White : SquareType.Empty);
        }
    }

    internal static SquareType Other(SquareType color)
    {
        // Swaps White (1) and Yellow (2), and maps Empty and Blocked onto each other.
        return (SquareType)(3 - (int)color);
    }

    // 1 for a clone, 2 for a jump, 0 for a move the rules refuse.
    static int Step(AtaxxGame* game, SquareType color, Render.Move move)
    {
        // This is the Chebyshev distance: from (0,0), the square (1,1) gives 1 and (2,1) gives 2.
        int step = Math.Max(Math.Abs(move.dstX - move.srcX), Math.Abs(move.dstY - move.srcY));
        bool legal = Module1.GetSquare(game, move.srcX, move.srcY) == color && Module1.GetSquare(game, move.dstX, move.dstY) == SquareType.Empty;
        return legal && step <= 2 ? step : 0;
    }

    internal static bool Play(AtaxxGame* game, SquareType color, Render.Move move)
    {
        int step = Step(game, color, move);
        if (step == 0)
        {
            return false;
        }
        if (step == 2)
        {
            Module1.SetSquare(game, move.srcX, move.srcY, SquareType.Empty);
        }
        // Every opponent piece in the 3x3 block around the target turns. The target itself is set
        // afterwards, since it was Empty.
        for (int y = move.dstY - 1; y <= move.dstY + 1; y++)
        {
            for (int x = move.dstX - 1; x <= move.dstX + 1; x++)
            {
                if (Module1.GetSquare(game, x, y) == Other(color))
                {
                    Module1.SetSquare(game, x, y, color);
                }
            }
        }
        Module1.SetSquare(game, move.dstX, move.dstY, color);
        return true;
    }

    internal static int Count(AtaxxGame* game, SquareType color)
    {
        int count = 0;
        for (int i = 0; i < game->width * game->height; i++)
        {
            if (Module1.GetSquare(game, i % game->width, i / game->width) == color)
            {
                count++;
            }
        }
        return count;
    }

    internal static List<Render.Move> Moves(AtaxxGame* game, SquareType color)
    {
        List<Render.Move> moves = new List<Render.Move>();
        for (int i = 0; i < game->width * game->height; i++)
        {
            int x = i % game->width, y = i / game->width;
            // Both offsets run from -2 to 2, so all 24 clone and jump targets plus the centre are
            // tried. The centre fails Step because its source is never Empty.
            for (int j = 0; j < 25; j++)
            {
                Render.Move move = new Render.Move { srcX = x, srcY = y, dstX = x + j % 5 - 2, dstY = y + j / 5 - 2 };
                if (Step(game, color, move) != 0)
                {
                    moves.Add(move);
                }
            }
        }
        return moves;
    }
}
