/*
 * Renders the tray glyph and a stop ring as square bitmaps with GDI+, and packs a bitmap into an
 * Icon. Draw maps a 20 by 13 grid, whose y runs upward, onto the bitmap through a scale and
 * translate. It builds each part with Rounded, which flips the part to screen order, then drops
 * the transform to paint the attention dot and spinner in pixels. Colour picks the shade from the
 * taskbar theme and fill state, and ToIcon wraps any result as a single-image ICO.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ObdaRix.Presentation;

// ラップトップとディスプレイの組を、タスクバー通知領域のアイコンとして描く。
// size は描画サイズで画素単位
public static class TrayGlyph
{
	/// <summary>
	/// Spinner steps per turn; each phase advances the arc by 360 / 12 = 30 degrees.
	/// </summary>
	public const int SpinnerPhases = 12;

	/// <summary>
	/// Grid extent of the glyph; BoxHeight is also the axis Rounded flips against, so parts must
	/// lie between 0 and 13.
	/// </summary>
	private const float BoxWidth = 20.0f;
	private const float BoxHeight = 13.0f;

	private const float LineWidth = 1.2f;

	public static Bitmap Draw(int size, bool isTaskbarLight, bool isFilled, bool needsAttention, int? spinnerPhase)
	{
		Bitmap image = new Bitmap(size, size);
		using Graphics graphics = Graphics.FromImage(image);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;

		// Scaling by size / 20.4 leaves a thin margin around the 20-wide box, and the pixel
		// translate centres it; for size 16 the scale is about 0.784, the box about 15.69 wide and
		// the left offset about 0.16.
		graphics.TranslateTransform((size - BoxWidth * size / 20.4f) / 2.0f, (size - BoxHeight * size / 20.4f) / 2.0f);
		graphics.ScaleTransform(size / 20.4f, size / 20.4f);
		using SolidBrush brush = new SolidBrush(Colour(isTaskbarLight, isFilled));
		using Pen pen = new Pen(brush, LineWidth);

		// 左にラップトップ
		using (GraphicsPath path = Rounded(LaptopScreen, 1.1f))
		{
			// The outline is stroked in both states, so the unfilled glyph still shows both
			// screens.
			if (isFilled) graphics.FillPath(brush, path);
			graphics.DrawPath(pen, path);
		}

		// 右にディスプレイ
		using (GraphicsPath path = Rounded(DisplayScreen, 1.1f))
		{
			if (isFilled) graphics.FillPath(brush, path);
			graphics.DrawPath(pen, path);
		}

		// Deck, neck and foot are solid in every state; the neck's radius of 0 keeps it a plain
		// rectangle.
		Fill(graphics, brush, LaptopDeck, 0.6f);
		Fill(graphics, brush, DisplayNeck, 0.0f);
		Fill(graphics, brush, DisplayFoot, 0.6f);

		if (needsAttention)
		{
			// 変換を外し、右上に赤い印を描く
			graphics.ResetTransform();
			using SolidBrush marker = new SolidBrush(Attention);
			float markerSize = size * 0.32f;
			graphics.FillEllipse(marker, size - markerSize, 0.0f, markerSize, markerSize);
		}

		// A null phase draws no spinner; otherwise it is painted last, in pixels, over whatever
		// lies in the top-right corner.
		if (spinnerPhase is int phase) DrawSpinner(graphics, size, Colour(isTaskbarLight, true), phase);
		return image;
	}

	// 停止の印: 円から角丸の四角をくり抜いた環。一時停止中は控えめな色で描く
	public static Bitmap DrawStop(int size, bool isTaskbarLight, bool isPaused)
	{
		Bitmap image = new Bitmap(size, size);
		using Graphics graphics = Graphics.FromImage(image);
		graphics.SmoothingMode = SmoothingMode.AntiAlias;
		// For size 16 the ring is 13.44 pixels across and the hole about 5.11.
		float diameter = size * 0.84f;
		float innerDiameter = diameter * 0.38f;
		using GraphicsPath ring = new GraphicsPath(FillMode.Alternate);
		ring.AddEllipse((size - diameter) / 2.0f, (size - diameter) / 2.0f, diameter, diameter);
		RectangleF inner = new RectangleF((size - innerDiameter) / 2.0f, (size - innerDiameter) / 2.0f, innerDiameter, innerDiameter);
		// innerCorner is the arcs' bounding size, so the hole's corner radius is half of it, about
		// 0.92 pixel at size 16.
		float innerCorner = innerDiameter * 0.36f;
		ring.StartFigure();
		ring.AddArc(inner.X, inner.Y, innerCorner, innerCorner, 180.0f, 90.0f);
		ring.AddArc(inner.Right - innerCorner, inner.Y, innerCorner, innerCorner, 270.0f, 90.0f);
		ring.AddArc(inner.Right - innerCorner, inner.Bottom - innerCorner, innerCorner, innerCorner, 0.0f, 90.0f);
		ring.AddArc(inner.X, inner.Bottom - innerCorner, innerCorner, innerCorner, 90.0f, 90.0f);
		ring.CloseFigure();
		using SolidBrush brush = new SolidBrush(isPaused ? Colour(isTaskbarLight, false) : Attention);
		graphics.FillPath(brush, ring);
		return image;
	}

	// PNG を一つだけ含む ICO をメモリ上で組み、アイコンとして読み込む
	public static Icon ToIcon(Bitmap bitmap)
	{
		using MemoryStream png = new MemoryStream();
		bitmap.Save(png, ImageFormat.Png);
		using MemoryStream icoStream = new MemoryStream();
		using BinaryWriter writer = new BinaryWriter(icoStream);
		// ICONDIR header of reserved zero, type 1 for icon and one image, written little-endian by
		// BinaryWriter as the format needs.
		writer.Write((short)0);
		writer.Write((short)1);
		writer.Write((short)1);
		// A width or height of 256 wraps to 0, which ICO reads as 256; colour count and reserved
		// bytes follow, then one plane and 32 bits per pixel.
		writer.Write((byte)(bitmap.Width % 256));
		writer.Write((byte)(bitmap.Height % 256));
		writer.Write((byte)0);
		writer.Write((byte)0);
		writer.Write((short)1);
		writer.Write((short)32);
		writer.Write((int)png.Length);
		// The PNG data follows the 6-byte header and the single 16-byte entry, hence offset 22.
		writer.Write(22);
		writer.Write(png.ToArray());
		icoStream.Position = 0;
		return new Icon(icoStream);
	}

	private static Color Colour(bool isTaskbarLight, bool isFilled)
	{
		// Light taskbars get dark shades and dark ones light shades; filled uses pure black or
		// white, outline a softer grey.
		return (isTaskbarLight, isFilled) switch
		{
			(true, true) => Color.FromArgb(255, 0, 0, 0),
			(true, false) => Color.FromArgb(255, 96, 96, 96),
			(false, true) => Color.FromArgb(255, 255, 255, 255),
			(false, false) => Color.FromArgb(255, 200, 200, 200),
		};
	}

	private static void DrawSpinner(Graphics graphics, int size, Color colour, int phase)
	{
		graphics.ResetTransform();
		float diameter = size * 0.4f;
		RectangleF circle = new RectangleF(size - diameter, 0.0f, diameter, diameter);
		// 弧の下を透明に抜いてから描く
		graphics.CompositingMode = CompositingMode.SourceCopy;
		using (SolidBrush clear = new SolidBrush(Color.Transparent))
		{
			graphics.FillEllipse(clear, circle);
		}

		graphics.CompositingMode = CompositingMode.SourceOver;
		float inset = size * 0.07f;
		// Shrinking by the pen width keeps the stroke, half of which lies outside the path, inside
		// the cleared circle.
		circle.Inflate(-inset, -inset);
		using Pen pen = new Pen(colour, inset)
		{
			StartCap = LineCap.Round,
			EndCap = LineCap.Round
		};
		// GDI+ angles run clockwise from 3 o'clock, so phase 0 starts the three-quarter arc at 12
		// o'clock and phase 3 starts it at 0 degrees.
		graphics.DrawArc(pen, circle, phase * 360.0f / SpinnerPhases - 90.0f, 270.0f);
	}

	private static void Fill(Graphics graphics, Brush brush, RectangleF rectangle, float radius)
	{
		using GraphicsPath path = Rounded(rectangle, radius);
		graphics.FillPath(brush, path);
	}

	private static GraphicsPath Rounded(RectangleF rectangle, float radius)
	{
		// 格子は下から上へ数えるため、上下を描画の向きに反転する
		float top = BoxHeight - rectangle.Bottom;
		GraphicsPath path = new GraphicsPath();
		if (radius == 0.0f)
		{
			path.AddRectangle(new RectangleF(rectangle.X, top, rectangle.Width, rectangle.Height));
			return path;
		}

		// The radius becomes the arc diameter, and the corners are traced clockwise from the
		// top-left.
		float diameter = radius * 2.0f;
		path.AddArc(rectangle.X, top, diameter, diameter, 180.0f, 90.0f);
		path.AddArc(rectangle.Right - diameter, top, diameter, diameter, 270.0f, 90.0f);
		path.AddArc(rectangle.Right - diameter, top + rectangle.Height - diameter, diameter, diameter, 0.0f, 90.0f);
		path.AddArc(rectangle.X, top + rectangle.Height - diameter, diameter, diameter, 90.0f, 90.0f);
		path.CloseFigure();
		return path;
	}

	/// <summary>
	/// Grid rectangles with y measured upward; DisplayFoot spans 0.9 to 2.1, where the neck begins
	/// and rises to 4.5, below the screen at 5.1.
	/// </summary>
	private static readonly RectangleF LaptopScreen = new RectangleF(1.8f, 3.9f, 6.0f, 4.2f);
	private static readonly RectangleF LaptopDeck = new RectangleF(0.2f, 2.1f, 9.2f, 1.2f);
	private static readonly RectangleF DisplayScreen = new RectangleF(10.4f, 5.1f, 8.8f, 6.4f);
	private static readonly RectangleF DisplayNeck = new RectangleF(14.0f, 2.1f, 1.6f, 2.4f);
	private static readonly RectangleF DisplayFoot = new RectangleF(12.0f, 0.9f, 5.6f, 1.2f);

	// 注意と停止を示す赤
	private static readonly Color Attention = Color.FromArgb(232, 17, 35);
}
