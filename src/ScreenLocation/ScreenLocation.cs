/*
 * Converts window placement on a grid of screens between pixels and two percentage forms. The
 * first form is percent of the whole screen. The second is relative: left or top as a percent of
 * the space the window leaves free, and width or height as a percent of the room above the minimum
 * size. ScreenHelper derives the total size from a per-screen base times XNumber/YNumber and
 * copies it into a CalculateHelper through setCalculateHelper. Its ref-based conversions do
 * nothing until that has been called.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Point = System.Windows.Point;
using Brushes = System.Windows.Media.Brushes;
using Line = System.Windows.Shapes.Line;
using Size = System.Windows.Size;

namespace VWC.ScreenLocation
{
	/// <summary>
	/// Holds one frame's size and minimum size plus relative percentages. It converts pixel
	/// position and size into relative values and solves back for pixels.
	/// </summary>
	public class CalculateHelper
	{		
		/// <summary>
		/// Width, MinWidth, Height and MinHeight are copied values, not live links, so they stay as
		/// they were when set.
		/// </summary>
		public double Width;
		public double MinWidth;
		public double Height;
		public double MinHeight;
		/// <summary>
		/// 相对位置百分比
		/// </summary>
		public double LeftRPercent;
		/// <summary>
		/// 相对大小百分比
		/// </summary>
		public double WidthRPercent;
		/// <summary>
		/// 相对位置百分比
		/// </summary>
		public double TopRPercent;
		/// <summary>
		/// 相对大小百分比
		/// </summary>
		public double HeightRPercent;

		/// <param name="l">left in real pixel</param>
		/// <param name="w"> width in real pixel </param>
		public double getLeftR( double l,double w )
		{
			// Left as a percent of the free horizontal space. For example, with Width 1366, l
			// 415.33 and w 535.33, the result is 415.33*100/830.67 = 50.
			return l * 100 / (this.Width - w);
		}

		public double getWidthR(double l, double w)
		{
			// Width above the minimum, as a percent of what remains right of the left edge after
			// the minimum. With w 535.33 and l 415.33 this gives 415.33*100/830.67 = 50.
			return (w - this.MinWidth) * 100 / (this.Width - this.MinWidth - l);
		}

		public double getTopR( double t ,double h )
		{
			return t * 100 / (this.Height - h );
		}

		public double getHeightR( double t , double h)
		{
			return (h - this.MinHeight) * 100 / (this.Height - this.MinHeight - t);
		}
		public double getNewWidthR( double neww, double oldl )
		{ return (neww - this.MinWidth) * 100 / (this.Width - this.MinWidth - oldl); }

		public double getNewLeftR( double newl ,double oldw )
		{ return newl * 100 / (this.Width - oldw ); }

		public double getNewHeightR( double newh,double oldt)
		{ return (newh - this.MinHeight) * 100 / (this.Height - this.MinHeight - oldt); }

		public double getNewTopR( double newt, double oldh)
		{return newt * 100 / (this.Height - oldh); }

		/// <summary>
		/// Solves getLeftR and getWidthR together, because the left offset depends on the width and
		/// the width on the left. Substituting one into the other gives w*(1 - wr*lr/10000) =
		/// MinWidth + wr/100*(Width*(1 - lr/100) - MinWidth). With 1366, 120, lr 50 and wr 50 this
		/// gives 401.5/0.75 = 535.33. When both percents are 100 the divisor is zero.
		/// </summary>
		public double getWidth()
		{
			double val = this.Width * (1 - this.LeftRPercent / 100) - this.MinWidth;
			val *= this.WidthRPercent / 100;
			val += this.MinWidth;
			val /= (1 - this.WidthRPercent * this.LeftRPercent / 10000);
			return val;
		}

		/// <summary>
		/// Recomputes the width, then takes LeftRPercent of the free space: (1366 - 535.33)*0.5 =
		/// 415.33.
		/// </summary>
		public double getLeft()
		{
			double val = (this.Width - getWidth()) * this.LeftRPercent / 100;
			return val;
		}

		public double getHeight()
		{
			double val = this.Height * (1 - this.TopRPercent / 100) - this.MinHeight;
			val *= this.HeightRPercent / 100;
			val += this.MinHeight;
			val /= (1 - this.HeightRPercent * this.TopRPercent / 10000);
			return val;
		}
	
		public double getTop()
		{
			double val = (this.Height - getHeight()) * this.TopRPercent / 100;
			return val;
		}
	
	}
	public class ScreenHelper
	{
		/// <summary>
		/// Count of screens across and down; every size property is multiplied by it.
		/// </summary>
		public int XNumber = 1;
		public int YNumber = 1;
		/// <summary>
		/// Per-screen base size and minimum window size in pixels.
		/// </summary>
		private int _width = 1366;
		private int _height = 768;
		private int _MinWidth = 120;
		private int _MinHeight = 120;

		public int MinWidth
		{
			get { return this._MinWidth * this.XNumber; }
		}
		public int MinHeight
		{
			get { return this._MinHeight * this.YNumber; }
		}
		public int Width
		{
			get { return this._width * this.XNumber; }
		}
		public int Height
		{
			get { return this._height * this.YNumber; }
		}
		public int WidthRelative;
		public int HeightRelative;
		public int TopRelative;
		public int LeftRelative;

		public int WidthPercent;
		public int HeightPercent;
		public int TopPercent;
		public int LeftPercent;

		public CalculateHelper ch;
		/// <summary>
		/// Must be called after XNumber and YNumber are set, since the helper stores copies of the
		/// products.
		/// </summary>
		public void setCalculateHelper()
		{
			this.ch = new CalculateHelper()
			{
				Width = this.Width,
				MinWidth = this.MinWidth,
				Height = this.Height,
				MinHeight = this.MinHeight
			};
		}
		/// <summary>
		/// Takes percents of the full width, turns them into pixels, then asks the helper for the
		/// relative width.
		/// </summary>
		public double getWidthR( double lp,double wp )
		{
			return this.ch.getWidthR(lp * this.Width / 100, wp * this.Width / 100);
		}
		public double getLeftR( double lp ,double wp )
		{
			return this.ch.getLeftR(lp * this.Width / 100, wp * this.Width / 100);
		}
		public double getHeightR( double tp ,double hp )
		{
			return this.ch.getHeightR(tp * this.Height / 100, hp * this.Height / 100);
		}
		public double getTopR( double tp ,double hp)
		{
			return this.ch.getTopR(tp * this.Height / 100, hp * this.Height / 100);
		}
		/// <summary>
		/// Returns early without touching l and w when no helper exists. The percents are left
		/// stored in the helper.
		/// </summary>
		public void ConvertLWToReal(double lr, double wr, ref int l, ref int w)
		{
			if (this.ch == null)
				return;
			this.ch.LeftRPercent = lr;
			this.ch.WidthRPercent = wr;
			w = this.getInt(this.ch.getWidth());
			l = this.getInt(this.ch.getLeft());
			Console.WriteLine("ConvertLWToReal {0} {1} -> {2} {3}",lr,wr,l,w);
		}
		public void ConvertTHToReal(double tr, double hr, ref int t, ref int h)
		{
			if (this.ch == null)
				return;
			this.ch.TopRPercent = tr;
			this.ch.HeightRPercent = hr;
			h = this.getInt(this.ch.getHeight());
			t = this.getInt(this.ch.getTop());
		}
		public void getWidthR(double oldl,int w,ref double newwr)
		{
			if (this.ch == null)
				return;
			newwr = ch.getNewWidthR(w, oldl);
		}
		public void getHeightR( double oldh,int h,ref double newhr)
		{
			if (this.ch == null)
				return;
			newhr = ch.getNewHeightR(h, oldh);
		}
		public void getLeftR( double oldw ,int l,ref double newlr )
		{
			if (this.ch == null)
				return;
			newlr = ch.getNewLeftR(l, oldw);
		}
		public void getTopR(double oldh ,int t , ref double newtr)
		{
			if (this.ch == null)
				return;
			newtr = ch.getNewTopR(t, oldh);
		}
		private int GetWidth(double lr, double wr)
		{
			// Same solution as CalculateHelper.getWidth, computed from the live properties and
			// rounded to an int.
			double val = wr * ((this.Width - this.MinWidth) - lr * this.Width / 100 ) /100;
			val += this.MinWidth;
			val /= (1 - wr * lr / 10000);
			return getInt(val);
		}
		private int GetHeight(double tr, double hr)
		{
			double val = hr * ((this.Height - this.MinHeight) - tr * this.Height / 100) / 100;
			val += this.MinHeight;
			val /= (1 - hr * tr / 10000);
			return getInt(val);
		}
		public int GetWidthPercent(double lr, double wr)
		{
			double val = this.GetWidth(lr, wr);
			val /= this.Width;
			return this.getInt(val * 100);
		}
		public int GetLeftPercent(double lr, double wr)
		{
			// Rounds the left pixel offset before dividing, so the percent comes from an integer
			// pixel value.
			double val= this.getInt(lr * (this.Width - this.GetWidth(lr, wr)) / 100);
			val /= this.Width;
			return this.getInt(val * 100);
		}
		public int GetHeightPercent(double tr, double hr)
		{
			double val = this.GetHeight(tr, hr);
			val /= this.Height;
			return this.getInt(val * 100);
		}
		public int GetTopPercent(double tr, double hr)
		{
			double val = this.getInt(tr * (this.Height - this.GetHeight(tr, hr)) / 100);
			val /= this.Height;
			return this.getInt(val * 100);
		}
		
		public int GetWidthRelative()
		{
			int val=0;
			// Example: WidthPercent 50 on 1366 gives 683 pixels; 683 - 120 = 563, and 563*100/1246
			// rounds to 45.
			int pixelW = this.getInt(this.WidthPercent * (double)this.Width / 100);
			val = pixelW - this.MinWidth;		
			// A window at or below the minimum width has a relative width of 0, never a negative
			// value.
			if (val > 0)
			{
				val = this.getInt( ((double)val) * 100 / (this.Width - this.MinWidth));
			}
			else
			{
				val = 0;
			}
			return val;
		}
		public int GetHeightRelative()
		{
			int val = 0;
			int pixelH = this.getInt(this.HeightPercent * (double)this.Height / 100);
			val = pixelH - this.MinHeight;		
			if (val > 0)
			{
				val = this.getInt(((double)val) * 100 / (this.Height - this.MinHeight));
			}
			else
			{
				val = 0;
			}
			return val;
		}

		public int GetLeftRelative()
		{
			int val = 0;
			// This pixel width uses integer division, which truncates, while pixelL below is
			// rounded.
			int pixelW = this.WidthPercent * this.Width / 100;
			int pixelL = this.getInt(this.LeftPercent * (double)this.Width / 100);
			val = this.getInt(((double)pixelL)* 100/ (this.Width - pixelW));
			return val; 
		}
		public int GetTopRelative()
		{
			int val = 0;
			int pixelH = this.HeightPercent * this.Height / 100;
			int pixelt = this.TopPercent * this.Height / 100;
			val = this.getInt(((double)pixelt) * 100 / (this.Height - pixelH));
			return val;
		}

		/// <summary>
		/// Math.Round here uses its default midpoint rule, which rounds to even, so 2.5 becomes 2
		/// and 3.5 becomes 4.
		/// </summary>
		private int getInt( double val)
		{
			 return (int)Math.Round(val);
		}
	}
}
