/*
 * Chooses a move by loading the board into a packed bit layout and running a negamax search on it.
 * Think decodes the winning move into a Render.Move. Search recurses with sign flips, Moves
 * generates packed moves, and Evaluate scores the leaves. The per-depth tables last only for one
 * Think call, and only the root call records the best move.
 */
using System;
using System.Collections.Generic;

namespace Ataxx;

// Negamax three plies deep on bit boards, with a transposition table for each depth.
internal unsafe struct BrainTwo
{
    internal Brain brain;

    internal struct BitBoard
    {
        /// <summary>
        /// Words 0-31 and 32-63 hold the two colours, and words 64-95 hold the squares that Moves
        /// may land on. Row r sits in word r+2 and column c in bit c+2, so offsets down to -2 stay
        /// in range. Word 96 holds the row count in bits 0-4, the column count in bits 5-9 and the
        /// mover flag in bit 31.
        /// </summary>
        internal fixed uint words[97];
    }

    internal struct BitBoardHashCompare : IEqualityComparer<BitBoard>
    {
        public bool Equals(BitBoard left, BitBoard right)
        {
            return !Module1.IsBitBoardGreater(&left, &right) && !Module1.IsBitBoardGreater(&right, &left);
        }

        public int GetHashCode(BitBoard board)
        {
            fixed (BitBoardHashCompare* compare = &this)
            {
                return (int)Module1.HashBitBoard(compare, &board);
            }
        }
    }

    internal static void Think(AtaxxGame* game, SquareType color)
    {
        BitBoard board;
        Module1.LoadBoard(&board, game->squares.first, game->width, game->height, color);
        Module1.ResetSearchCounter();
        // Index 0 stays null, because depth 0 returns before any lookup.
        Dictionary<BitBoard, double>[] tables = new Dictionary<BitBoard, double>[4];
        for (int depth = 1; depth < 4; depth++)
        {
            tables[depth] = new Dictionary<BitBoard, double>(new BitBoardHashCompare());
        }
        uint move = 0u;
        Search(&board, 3, tables, &move);
        // Bit 30 marks a real move, so a root that records no move leaves 0, which decodes as a
        // pass. For example, 0xC0000042 decodes as a jump from (0,0) to (2,2).
        bool pass = (move & 0x40000000u) == 0u;
        Module1.BrainTwoMove = new Render.Move { srcX = pass ? -1 : (int)(move >> 15) & 31, srcY = (int)(move >> 10) & 31, dstX = (int)(move >> 5) & 31, dstY = (int)move & 31 };
    }

    static double Search(BitBoard* board, int depth, Dictionary<BitBoard, double>[] tables, uint* best)
    {
        double score;
        Module1.SearchCounter++;
        if (depth == 0 || Module1.StopRequested)
        {
            return Evaluate(board);
        }
        if (tables[depth].TryGetValue(*board, out score))
        {
            return score;
        }
        List<uint> moves = Moves(board);
        if (moves.Count == 0)
        {
            BitBoard passed = *board;
            uint pass = 0u;
            Module1.ApplyMove(&passed, &pass);
            // If the opponent cannot move after the pass either, the game is over and this board
            // is scored as it stands.
            score = Moves(&passed).Count == 0 ? Evaluate(board) : -Search(&passed, depth - 1, tables, null);
        }
        else
        {
            score = -Module1.SearchBestScore;
            foreach (uint move in moves)
            {
                BitBoard next = *board;
                uint value = move;
                Module1.ApplyMove(&next, &value);
                double result = -Search(&next, depth - 1, tables, null);
                if (result > score)
                {
                    score = result;
                    // Only the root passes a non-null best, so deeper levels never overwrite the
                    // chosen move.
                    if (best != null)
                    {
                        *best = move;
                    }
                }
            }
        }
        tables[depth][*board] = score;
        return score;
    }

    // The mover's pieces less the opponent's.
    static double Evaluate(BitBoard* board)
    {
        uint* words = (uint*)board;
        int score = 0;
        for (int i = 0; i < 32; i++)
        {
            for (uint yellow = words[i], white = words[32 + i]; yellow != 0u || white != 0u; yellow >>= 1, white >>= 1)
            {
                score += (int)(yellow & 1u) - (int)(white & 1u);
            }
        }
        // The raw sum counts words 0-31 minus words 32-63. It is flipped when bit 31 says the
        // other half is to move.
        return (words[96] & 0x80000000u) != 0u ? score : -score;
    }

    // One clone a target next to the mover's pieces, and every jump.
    static List<uint> Moves(BitBoard* board)
    {
        uint* words = (uint*)board;
        uint* mover = (words[96] & 0x80000000u) != 0u ? words : words + 32;
        List<uint> moves = new List<uint>();
        for (int row = 0; row < (words[96] & 31u); row++)
        {
            for (int column = 0; column < ((words[96] >> 5) & 31u); column++)
            {
                if ((words[64 + row + 2] & (1u << (column + 2))) == 0u)
                {
                    continue;
                }
                bool cloned = false;
                for (int y = row - 2; y <= row + 2; y++)
                {
                    for (int x = column - 2; x <= column + 2; x++)
                    {
                        bool jump = Math.Abs(x - column) == 2 || Math.Abs(y - row) == 2;
                        // Every clone onto one target yields the same board, so only the first is
                        // kept. Each jump empties a different source, so all jumps are kept.
                        if ((mover[y + 2] & (1u << (x + 2))) != 0u && (jump || !cloned))
                        {
                            moves.Add((jump ? 0xC0000000u : 0x40000000u) | (uint)(x << 15 | y << 10 | column << 5 | row));
                            cloned |= !jump;
                        }
                    }
                }
            }
        }
        return moves;
    }
}
