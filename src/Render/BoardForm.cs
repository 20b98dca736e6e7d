/*
 * Draws the board, takes the player's clicks and runs the computer side on a worker thread. A 30
 * ms timer drives turns through Module1.BrainState: 1 means a search is running, 2 means brainMove
 * is ready to play on the UI thread, and 0 means idle. Play applies a move, hands the turn over,
 * and handles forced passes and the end of the game.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ataxx;

namespace Render;

/// <summary>
/// Coordinates are board squares, and a srcX below 0 means a pass.
/// </summary>
internal struct Move
{
    internal int srcX, srcY, dstX, dstY;
}

// The board window: the player is Yellow and moves first; the active brain plays White.
internal unsafe class BoardForm : Form
{
    const int Cell = 60;
    AtaxxGame* game;
    AnimationManager animations = new AnimationManager();
    MenuStrip menu = new MenuStrip();
    SquareType toMove;
    int selX, selY;
    Move brainMove;
    System.Threading.Thread thread;

    internal BoardForm()
    {
        Text = "Ataxx";
        DoubleBuffered = true;
        menu.Items.Add("New game", null, NewGame);
        menu.Items.Add("Brain One", null, ChooseBrainOne);
        menu.Items.Add("Brain Two", null, ChooseBrainTwo);
        Controls.Add(menu);
        ClientSize = new Size(7 * Cell, 7 * Cell + menu.Height);
        // Module1.Game is [FixedAddressValueType], so its address outlives this block.
        fixed (AtaxxGame* pointer = &Module1.Game)
        {
            game = pointer;
        }
        ChooseBrainOne(null, null);
        NewGame(null, null);
        Timer timer = new Timer { Interval = 30 };
        timer.Tick += OnTick;
        timer.Start();
    }

    void NewGame(object sender, EventArgs e)
    {
        StopBrain();
        AtaxxGame.NewGame(game);
        animations.Reset();
        toMove = SquareType.Yellow;
        selX = -1;
    }

    void ChooseBrainOne(object sender, EventArgs e)
    {
        fixed (BrainOne* one = &Module1.BrainOneInstance)
        {
            Module1.ActiveBrain = &one->brain;
        }
    }

    void ChooseBrainTwo(object sender, EventArgs e)
    {
        fixed (BrainTwo* two = &Module1.BrainTwoInstance)
        {
            // The number must be 2 for Brain.Think to route to Brain Two, so it is set on every
            // choice.
            two->brain.number = 2;
            Module1.ActiveBrain = &two->brain;
        }
    }

    void StopBrain()
    {
        // Brain Two's Search reads this flag to cut its search short. The join waits for the
        // worker, and resetting BrainState discards any move it left ready.
        Module1.StopRequested = true;
        if (thread != null)
        {
            thread.Join();
        }
        Module1.StopRequested = false;
        Module1.BrainState = 0;
    }

    void Think()
    {
        brainMove = Brain.Think(Module1.ActiveBrain, game, SquareType.White);
        // brainMove is written before BrainState turns 2, because OnTick waits for 2 before
        // reading the move.
        Module1.BrainActive = false;
        Module1.BrainState = 2;
    }

    void OnTick(object sender, EventArgs e)
    {
        if (Module1.BrainState == 2)
        {
            Module1.BrainState = 0;
            Play(SquareType.White, brainMove);
        }
        else if (toMove == SquareType.White && Module1.BrainState == 0 && animations.PiecesDone())
        {
            Module1.BrainState = 1;
            Module1.BrainActive = true;
            thread = new System.Threading.Thread(Think);
            thread.Start();
        }
        Invalidate();
    }

    void Say(string message, int steps)
    {
        animations.AddAnimation(new AnimationManager.Animation { message_ = message, fontSize_ = 20, color_ = Color.Red, srcY_ = 3, dstY_ = 3, steps_ = steps });
    }

    // A move or a pass (srcX < 0); then Yellow's pass or the game's end.
    void Play(SquareType color, Move move)
    {
        if (move.srcX < 0)
        {
            Say(color + " passes", 60);
        }
        else if (AtaxxGame.Play(game, color, move))
        {
            animations.AddAnimation(new AnimationManager.Animation { srcX_ = move.srcX, srcY_ = move.srcY, dstX_ = move.dstX, dstY_ = move.dstY, steps_ = 10, color_ = color == SquareType.White ? Color.White : Color.Yellow });
            selX = -1;
        }
        else
        {
            // A refused move changes nothing, so the turn and the selection stay as they were.
            return;
        }
        toMove = AtaxxGame.Other(color);
        if (AtaxxGame.Moves(game, toMove).Count > 0)
        {
            return;
        }
        if (AtaxxGame.Moves(game, color).Count == 0)
        {
            int yellow = AtaxxGame.Count(game, SquareType.Yellow), white = AtaxxGame.Count(game, SquareType.White);
            // Setting the mover to Empty blocks both clicks and new searches. With 30 Yellow and
            // 19 White the message reads "Yellow wins 30-19".
            toMove = SquareType.Empty;
            Say((yellow > white ? "Yellow wins " : white > yellow ? "White wins " : "Draw ") + Math.Max(yellow, white) + "-" + Math.Min(yellow, white), 100000);
        }
        else if (toMove == SquareType.Yellow)
        {
            // The player cannot move but White can, so Yellow passes at once and the turn goes
            // back to White. When White is the one stuck, the brain returns its own pass instead.
            Play(SquareType.Yellow, new Move { srcX = -1 });
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        int x = e.X, y = e.Y - menu.Height;
        // The point is mapped against the 420-pixel board, and points outside it are refused.
        if (toMove != SquareType.Yellow || !Module1.MapPointToSquare(game, Cell * game->width, Cell * game->height, &x, &y))
        {
            return;
        }
        // Clicking one of the player's own pieces moves the selection; any other square is tried
        // as the destination.
        if (Module1.GetSquare(game, x, y) == SquareType.Yellow)
        {
            selX = x;
            selY = y;
        }
        else if (selX >= 0)
        {
            Play(SquareType.Yellow, new Move { srcX = selX, srcY = selY, dstX = x, dstY = y });
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.TranslateTransform(0, menu.Height);
        for (int y = 0; y < game->height; y++)
        {
            for (int x = 0; x < game->width; x++)
            {
                SquareType square = Module1.GetSquare(game, x, y);
                // Each cell is drawn one pixel short, leaving a gap between cells.
                e.Graphics.FillRectangle(x == selX && y == selY ? Brushes.LightGreen : Brushes.DimGray, x * Cell, y * Cell, Cell - 1, Cell - 1);
                if (square != SquareType.Empty)
                {
                    e.Graphics.FillEllipse(square == SquareType.White ? Brushes.White : Brushes.Yellow, x * Cell + 4, y * Cell + 4, Cell - 8, Cell - 8);
                }
            }
        }
        animations.Draw(e.Graphics, Cell);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The worker thread is joined before the window closes.
        StopBrain();
        base.OnFormClosing(e);
    }
}
