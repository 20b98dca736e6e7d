/*
 * Holds process-wide static state for an Ataxx game and its two engines: scores, thread and search
 * limits, engine instances, their chosen moves and a stop flag, all seeded by the static
 * constructor. It also provides raw-pointer helpers that read and write board squares through
 * fixed byte offsets: width at 0, height at 4 and the square vector at 8 in a game, with the
 * vector first in an engine game state. A packed bitboard serves the second engine. It has 32-word
 * planes for yellow (0–31), white (32–63) and empty (64–95), plus an info word at index 96.
 * LoadBoard builds it, ApplyMove advances it, and HashBitBoard and IsBitBoardGreater key and order
 * it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal class Module1
{
    [FixedAddressValueType]
    internal static double BestScore;

    [FixedAddressValueType]
    internal static double PreviousBestScore;

    [FixedAddressValueType]
    internal static int MaxThreads;

    [FixedAddressValueType]
    internal static int MinThreads;

    [FixedAddressValueType]
    internal static Ataxx.BrainOne BrainOneInstance;

    /// <summary>
    /// Volatile so a flag set on one thread is seen by a search loop running on another without
    /// locking.
    /// </summary>
    [FixedAddressValueType]
    internal static volatile bool StopRequested;

    [FixedAddressValueType]
    internal static Render.Move BrainOneMove;

    [FixedAddressValueType]
    internal static Ataxx.AtaxxGame Game;

    [FixedAddressValueType]
    internal static unsafe Ataxx.Brain* ActiveBrain;

    [FixedAddressValueType]
    internal static Ataxx.BrainTwo BrainTwoInstance;

    [FixedAddressValueType]
    internal static bool BrainActive;

    [FixedAddressValueType]
    internal static int BrainState;

    [FixedAddressValueType]
    internal static Render.Move BrainTwoMove;

    [FixedAddressValueType]
    internal static int PlayerCount;

    [FixedAddressValueType]
    internal static int BoardCapacity;

    [FixedAddressValueType]
    internal static int NodeCounter;

    [FixedAddressValueType]
    internal static int SearchCounter;

    [FixedAddressValueType]
    internal static double SearchBestScore;

    [FixedAddressValueType]
    internal static double SearchPreviousBestScore;

    [FixedAddressValueType]
    internal static int SearchCapacity;

    [FixedAddressValueType]
    internal static int SearchDepth;

    [FixedAddressValueType]
    internal static int SearchLimit;

    [DllImport("MSVCR80.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void free(void* p0);

    [DllImport("MSVCR80.dll", EntryPoint = "_invalid_parameter_noinfo", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _invalid_parameter_noinfo();

    /// <summary>
    /// The order matters. ResetBestScore runs before SavePreviousBestScore and SetBestScoreInfinity
    /// runs before CopyBestScore, so both "previous" scores start at positive infinity rather than
    /// zero. NodeCounter and SearchCounter are not reset here and start at their default of zero.
    /// </summary>
    static Module1()
    {
        ResetBestScore();
        SavePreviousBestScore();
        ResetMaxThreads();
        ResetMinThreads();
        ResetPlayerCount();
        ResetBoardCapacity();
        SetBestScoreInfinity();
        CopyBestScore();
        ResetSearchCapacity();
        ResetSearchDepth();
        ResetSearchLimit();
    }

    internal static void ResetBestScore()
    {
        BestScore = double.PositiveInfinity;
    }

    internal static void SavePreviousBestScore()
    {
        PreviousBestScore = BestScore;
    }

    /// <summary>
    /// Releases memory through the C runtime's free, pairing with buffers that runtime allocated,
    /// such as the vector storage cleared in ClearGameState.
    /// </summary>
    internal unsafe static void delete(void* p)
    {
        free(p);
    }

    internal static void ResetMaxThreads()
    {
        MaxThreads = 32;
    }

    internal static void ResetMinThreads()
    {
        MinThreads = 32;
    }

    internal static void ResetPlayerCount()
    {
        PlayerCount = 32;
    }

    /// <summary>
    /// Squares are stored row-major, so the index is width * y + x; for example, on a 7-wide board
    /// (3, 2) is element 17. Coordinates off the board are ignored silently.
    /// </summary>
    internal unsafe static void SetSquare(Ataxx.AtaxxGame* game, int x, int y, Ataxx.SquareType piece)
    {
        if (x >= 0)
        {
            int width = *(int*)game;
            int height = *(int*)((byte*)game + 4);
            if (width > x && y >= 0 && height > y)
            {
                *GetVectorElementChecked((std.vector*)((byte*)game + 8), (uint)(width * y + x)) = piece;
            }
        }
    }

    /// <summary>
    /// Any coordinate off the board reads as Blocked, so neighbour scans can step past the edges
    /// and see a wall instead of failing.
    /// </summary>
    internal unsafe static Ataxx.SquareType GetSquare(Ataxx.AtaxxGame* game, int x, int y)
    {
        if (x >= 0)
        {
            int width = *(int*)game;
            if (width > x)
            {
                int height = *(int*)((byte*)game + 4);
                if (y >= 0 && height > y)
                {
                    return *GetVectorElement((std.vector*)((byte*)game + 8), (uint)(width * y + x));
                }
                return Ataxx.SquareType.Blocked;
            }
        }
        return Ataxx.SquareType.Blocked;
    }

    internal static void ResetBoardCapacity()
    {
        BoardCapacity = 32;
    }

    /// <summary>
    /// Same row-major indexing as SetSquare, except the vector sits at the start of the state and
    /// width and height follow it at 4 and 8 bytes past its end.
    /// </summary>
    internal unsafe static void SetGameSquare(Ataxx.BrainOne.GameState* state, int i, int j, Ataxx.SquareType val)
    {
        if (i >= 0)
        {
            int width = *(int*)((byte*)state + sizeof(std.vector) + 4);
            int height = *(int*)((byte*)state + sizeof(std.vector) + 8);
            if (width > i && j >= 0 && height > j)
            {
                *GetVectorElementChecked((std.vector*)state, (uint)(width * j + i)) = val;
            }
        }
    }

    /// <summary>
    /// Gives a strict ordering: first by info word (side to move, width, height), then row by row,
    /// comparing the yellow, white and empty words of each row in turn. Boards that are equal
    /// return false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsBitBoardGreater(Ataxx.BrainTwo.BitBoard* left, Ataxx.BrainTwo.BitBoard* right)
    {
        uint* leftWords = (uint*)left;
        uint* rightWords = (uint*)right;
        uint leftInfo = leftWords[96];
        uint rightInfo = rightWords[96];
        if (leftInfo < rightInfo)
        {
            return false;
        }
        if (leftInfo > rightInfo)
        {
            return true;
        }
        for (int row = 0; row < 32; row++)
        {
            for (int plane = 0; plane < 3; plane++)
            {
                uint leftValue = leftWords[plane * 32 + row];
                uint rightValue = rightWords[plane * 32 + row];
                if (leftValue < rightValue)
                {
                    return false;
                }
                if (leftValue > rightValue)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Move word layout: bit 30 marks a real move (without it only the side to move flips, i.e. a
    /// pass), and bit 31 marks a jump that vacates the source. Bits 15–19 hold the source column,
    /// 10–14 the source row, 5–9 the target column and 0–4 the target row. Bit 31 of the info word
    /// selects yellow (plane 0) as the mover, otherwise white.
    /// </summary>
    internal unsafe static void ApplyMove(Ataxx.BrainTwo.BitBoard* board, uint* move)
    {
        uint value = *move;
        uint* words = (uint*)board;
        if ((value & 0x40000000u) != 0u)
        {
            uint* mover = words + 32;
            uint* opponent = words;
            if ((words[96] & 0x80000000u) != 0u)
            {
                mover = words;
                opponent = words + 32;
            }
            uint* empty = words + 64;
            int fromRow = (int)(value >> 10) & 31;
            int toColumn = (int)(value >> 5) & 31;
            int toRow = (int)value & 31;
            // Zero for a clone move, because bit 31 is clear, so the empty and mover updates below
            // leave the source untouched. For a jump it is the source bit in the padded column
            // position.
            uint source = (value >> 31) << ((int)((value >> 15) & 31) + 2);
            empty[fromRow + 2] |= source;
            uint target = 1u << (toColumn + 2);
            empty[toRow + 2] &= ~target;
            // Covers target columns −1..+1 in padded bits. For example, target column 0 gives 7 <<
            // 1, bits 1–3, where bit 1 is padding that LoadBoard leaves zero, so the edge needs no
            // check.
            uint mask = 7u << (toColumn + 1);
            // Captures are read from the three padded rows around the target before any plane
            // changes, then moved from opponent to mover.
            uint above = opponent[toRow + 1] & mask;
            uint middle = opponent[toRow + 2] & mask;
            uint below = opponent[toRow + 3] & mask;
            opponent[toRow + 1] ^= above;
            opponent[toRow + 2] ^= middle;
            opponent[toRow + 3] ^= below;
            mover[fromRow + 2] ^= source;
            mover[toRow + 1] |= above;
            mover[toRow + 2] |= target | middle;
            mover[toRow + 3] |= below;
        }
        // Runs for passes as well, so the turn always alternates.
        words[96] ^= 0x80000000u;
    }

    /// <summary>
    /// Each cell (x, y) lands at bit x + 2 of word y + 2 in its plane, leaving two padding rows and
    /// columns that ApplyMove can touch without bounds checks. This means width and height must
    /// stay at most 30. The info word packs width into bits 5–9, height into bits 0–4 and
    /// yellow-to-move into bit 31.
    /// </summary>
    internal unsafe static void LoadBoard(Ataxx.BrainTwo.BitBoard* bitBoard, Ataxx.SquareType* board, int width, int height, Ataxx.SquareType toMove)
    {
        uint* words = (uint*)bitBoard;
        uint info = (uint)((width & 31) << 5 | height & 31);
        words[96] = info;
        if (toMove == Ataxx.SquareType.Yellow)
        {
            words[96] = info | 0x80000000u;
        }
        // All 96 plane words are zeroed first, so padding and any square that is not Empty, White
        // or Yellow (such as Blocked) keeps no bit in any plane.
        for (int i = 0; i < 32; i++)
        {
            words[64 + i] = 0u;
            words[32 + i] = 0u;
            words[i] = 0u;
        }
        Ataxx.SquareType* row = board;
        for (int y = 0; y < height; y++)
        {
            uint* yellowRow = words + y + 2;
            uint* whiteRow = words + 32 + y + 2;
            uint* emptyRow = words + 64 + y + 2;
            for (int x = 0; x < width; x++)
            {
                uint bit = 1u << (x + 2);
                switch (row[x])
                {
                    case Ataxx.SquareType.Empty:
                        *yellowRow &= ~bit;
                        *whiteRow &= ~bit;
                        *emptyRow = (*emptyRow & ~bit) | bit;
                        break;
                    case Ataxx.SquareType.White:
                        *yellowRow &= ~bit;
                        *emptyRow &= ~bit;
                        *whiteRow = (*whiteRow & ~bit) | bit;
                        break;
                    case Ataxx.SquareType.Yellow:
                        *whiteRow &= ~bit;
                        *emptyRow &= ~bit;
                        *yellowRow = (*yellowRow & ~bit) | bit;
                        break;
                }
            }
            // The source array is row-major with stride width, matching the game's square vector.
            row += width;
        }
    }

    /// <summary>
    /// XORs the info word with every plane word. Equal boards always hash equal, and unequal ones
    /// are told apart by IsBitBoardGreater.
    /// </summary>
    internal unsafe static uint HashBitBoard(Ataxx.BrainTwo.BitBoardHashCompare* compare, Ataxx.BrainTwo.BitBoard* board)
    {
        uint* words = (uint*)board;
        uint hash = words[96];
        for (int i = 0; i < 32; i++)
        {
            hash ^= words[i] ^ words[32 + i] ^ words[64 + i];
        }
        return hash;
    }

    /// <summary>
    /// Frees the vector's buffer and nulls its first, last and end pointers, so the vector reads as
    /// empty and a later clear does not free the same buffer twice.
    /// </summary>
    internal unsafe static void ClearGameState(Ataxx.BrainOne.GameState* state)
    {
        void** storage = (void**)((byte*)state + sizeof(void*));
        void* first = storage[0];
        if (first != null)
        {
            delete(first);
        }
        storage[0] = null;
        storage[1] = null;
        storage[2] = null;
    }

    /// <summary>
    /// The vector's first-element pointer is at one pointer offset and its last pointer at two.
    /// Their difference is the element count, so positions at or past it, or a null buffer, trigger
    /// the C runtime's invalid-parameter handler.
    /// </summary>
    internal unsafe static Ataxx.SquareType* GetVectorElement(std.vector* vector, uint position)
    {
        Ataxx.SquareType* first = *(Ataxx.SquareType**)((byte*)vector + sizeof(void*));
        if (first == null || position >= (uint)(*(Ataxx.SquareType**)((byte*)vector + 2 * sizeof(void*)) - first))
        {
            _invalid_parameter_noinfo();
        }
        return first + position;
    }

    internal unsafe static Ataxx.SquareType* GetVectorElementChecked(std.vector* vector, uint position)
    {
        Ataxx.SquareType* first = *(Ataxx.SquareType**)((byte*)vector + sizeof(void*));
        if (first == null || position >= (uint)(*(Ataxx.SquareType**)((byte*)vector + 2 * sizeof(void*)) - first))
        {
            _invalid_parameter_noinfo();
        }
        return first + position;
    }

    internal static void SetBestScoreInfinity()
    {
        SearchBestScore = double.PositiveInfinity;
    }

    internal static void CopyBestScore()
    {
        SearchPreviousBestScore = SearchBestScore;
    }

    internal static void ResetSearchCapacity()
    {
        SearchCapacity = 32;
    }

    internal static void ResetSearchCounter()
    {
        SearchCounter = 0;
    }

    internal static void ResetNodeCounter()
    {
        NodeCounter = 0;
    }

    /// <summary>
    /// Converts pixel coordinates to a cell in place using integer cell sizes. With a
    /// 700-pixel-wide image and width 7 each cell is 100 pixels, so x = 350 maps to column 3. With
    /// a 705-pixel image, x = 702 gives column 7, which is rejected. imgWidth and imgHeight must be
    /// at least width and height, or the divisor is zero.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool MapPointToSquare(Ataxx.AtaxxGame* game, int imgWidth, int imgHeight, int* mx, int* my)
    {
        int column = *mx;
        if (column >= 0 && *my >= 0)
        {
            int width = *(int*)game;
            int height = *(int*)((byte*)game + 4);
            *mx = column / (imgWidth / width);
            int row = *my / (imgHeight / height);
            *my = row;
            column = *mx;
            return column < width && row < height && 0 <= column && 0 <= row;
        }
        return false;
    }

    internal static void ResetSearchDepth()
    {
        SearchDepth = 32;
    }

    internal static void ResetSearchLimit()
    {
        SearchLimit = 32;
    }
}
