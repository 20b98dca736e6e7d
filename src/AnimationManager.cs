/*
 * Keeps timed animations that each slide a message or a filled disc in a straight line between
 * cell positions. AddAnimation stamps the current frame as the start. Each Draw advances the
 * frame, draws every animation, drops finished ones and recomputes whether any disc is still
 * moving, which PiecesDone reports.
 */
using System.Drawing;
using System.Collections;

class AnimationManager
{
	public class Animation
	{
		public int srcX_,srcY_;
		public int dstX_,dstY_;
		public string message_;
		public int steps_;
		public Color color_;
		public int fontSize_;
		public int startTime_;

		public Animation()
		{
			message_ = null;
			fontSize_ = 32;
		}
	}

	private int frame_;
	private ArrayList anims_;
	bool piecesDone_;
	public void AddAnimation(Animation anim)
	{
		anim.startTime_ = frame_;
		// Adding a disc clears the flag at once, so PiecesDone is false even before the next Draw.
		piecesDone_ &= anim.message_ != null;
		anims_.Add(anim);
	}

	public AnimationManager()
	{
		anims_ = new ArrayList();
		frame_ = 0;
		piecesDone_ = true;
	}
	public void Reset()
	{
		anims_.Clear();
		frame_ = 0;
		piecesDone_ = true;
	}

	public bool PiecesDone()
	{
		return piecesDone_;
	}

	private void LinInterp( out float x, out float y, Animation anim)
	{
		// Dividing by steps+1 keeps the fraction below 1: with steps 3, Draw sees elapsed 1, 2, 3,
		// drawing at 0.25, 0.5 and 0.75, then removes it.
		float pct = (float) (frame_ - anim.startTime_) / (anim.steps_ + 1);
		x = (anim.dstX_ - anim.srcX_) * pct + anim.srcX_;
		y = anim.srcY_ + pct * (anim.dstY_ - anim.srcY_);
	}

	// Called once a frame; positions are in squares of cell pixels.
	public void Draw(Graphics g, int cell)
	{
		frame_++;
		piecesDone_ = true;
		// Loops over a copy so Remove inside the loop does not break enumeration.
		foreach (Animation anim in anims_.ToArray())
		{
			float x, y;
			LinInterp(out x, out y, anim);
			if (anim.message_ != null)
				g.DrawString(anim.message_, new Font(FontFamily.GenericSansSerif, anim.fontSize_), new SolidBrush(anim.color_), x * cell, y * cell);
			else
				g.FillEllipse(new SolidBrush(anim.color_), x * cell + 4, y * cell + 4, cell - 8, cell - 8);
			if (frame_ - anim.startTime_ >= anim.steps_)
				anims_.Remove(anim);
			else if (anim.message_ == null)
				piecesDone_ = false;
		}
	}
}
