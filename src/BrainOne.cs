/*
 * Scores each legal move of the side to move by playing it on a scratch board and counting that
 * side's pieces afterwards. The scratch board shares the brain's own square buffer.
 */
namespace Ataxx;

internal unsafe struct BrainOne
{
    internal Brain brain;
    internal GameState state;

    internal struct GameState
    {
        internal std.vector squares;
        internal SquareType toMove;
        internal int width;
        internal int height;
    }

    // Keeps the legal move that leaves it the most pieces, tried on its own copy.
    internal static void Think(BrainOne* brainOne, AtaxxGame* game, SquareType color)
    {
        GameState* state = &brainOne->state;
        double best = -Module1.BestScore;
        Module1.ResetNodeCounter();
        // A srcX of -1 is the pass the caller receives when no move is tried.
        Module1.BrainOneMove.srcX = -1;
        std.vector.Allocate(&state->squares, game->width * game->height);
        state->toMove = color;
        state->width = game->width;
        state->height = game->height;
        foreach (Render.Move move in AtaxxGame.Moves(game, color))
        {
            // The buffer is recopied before every move because Play changes it in place.
            for (int i = 0; i < game->width * game->height; i++)
            {
                Module1.SetGameSquare(state, i % game->width, i / game->width, Module1.GetSquare(game, i % game->width, i / game->width));
            }
            AtaxxGame copy = new AtaxxGame { width = state->width, height = state->height, squares = state->squares };
            AtaxxGame.Play(&copy, state->toMove, move);
            Module1.NodeCounter++;
            int score = AtaxxGame.Count(&copy, state->toMove);
            // The strict comparison keeps the first of equal scores, in Moves order.
            if (score > best)
            {
                best = score;
                Module1.BrainOneMove = move;
            }
        }
        Module1.ClearGameState(state);
    }
}
