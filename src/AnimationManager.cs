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
		frame_ = 0;
		piecesDone_ = true;
	}

	public bool PiecesDone()
	{
		return piecesDone_;
	}

	private void LinInterp( out float x, out float y, Animation anim)
	{
		int xs;
		float dy = anim.dstY_ - anim.srcY_;
		float pct = (float) (frame_ - anim.startTime_) / (anim.steps_ + 1);
		xs = anim.srcX_;
		x = (anim.dstX_ - xs) * pct + xs;
		y = anim.srcY_ + pct * dy;
	}
};
