/*
 * Draws a simulated character LCD into a GTK drawing area. Callers set cells with DrawChar or
 * Clear, which only change the code and inverse grids, then call Repaint. GTK then raises the
 * expose event, where every cell is painted from those grids. Colors replaces the three colours
 * and redraws at once.
 */
using System;
using Gtk;

namespace MyLCDDisplay
{
	/// <summary>
	/// The drawn LCD: 24 columns by 2 rows of character cells. Codes 16 to 19 draw a bar 1 to 4
	/// fifths full and 20 a full one (see MainWindow.ProgressBarString). Positions off the grid
	/// are ignored.
	/// </summary>
	public class MyLCD : Gtk.DrawingArea
	{
		const int COLUMNS = 24;
		const int ROWS = 2;
		const int CELL_WIDTH = 14;
		const int CELL_HEIGHT = 24;

		/// <summary>
		/// Both grids are indexed [column, row], matching the x, y order of DrawChar.
		/// </summary>
		int[,] m_codes = new int[COLUMNS, ROWS];
		bool[,] m_inverse = new bool[COLUMNS, ROWS];
		Cairo.Color m_background = new Cairo.Color(0, 0, 0);
		Cairo.Color m_charbackground = new Cairo.Color(0.19, 0.19, 0.19);
		Cairo.Color m_charforeground = new Cairo.Color(0.36, 0.99, 0.04);

		public MyLCD()
		{
			// Adds a 4-pixel margin on each side around the grid: 24*14+8 = 344 by 2*24+8 = 56
			// pixels.
			SetSizeRequest(COLUMNS * CELL_WIDTH + 8, ROWS * CELL_HEIGHT + 8);
			Clear();
		}

		public void Clear()
		{
			for (int x = 0; x < COLUMNS; x++)
			{
				for (int y = 0; y < ROWS; y++)
				{
					// A space draws only the cell background, because OnExposeEvent shows text
					// only for codes above ' '.
					m_codes[x, y] = ' ';
					m_inverse[x, y] = false;
				}
			}
		}

		public void DrawChar(int x, int y, int code, bool inverse)
		{
			if (x < 0 || x >= COLUMNS || y < 0 || y >= ROWS)
			{
				return;
			}
			m_codes[x, y] = code;
			m_inverse[x, y] = inverse;
		}

		public void Repaint()
		{
			// DrawChar and Clear do not redraw, so a batch of cell changes shows only after this
			// call.
			QueueDraw();
		}

		/// <summary>
		/// Takes the "0xRRGGBB" strings the settings hold.
		/// </summary>
		public void Colors(string background, string charbackground, string charforeground)
		{
			m_background = ParseColor(background);
			m_charbackground = ParseColor(charbackground);
			m_charforeground = ParseColor(charforeground);
			QueueDraw();
		}

		static Cairo.Color ParseColor(string color)
		{
			// Substring(2) drops the two-character prefix, and the rest is read as hex. For
			// example "0x303030" gives 48/255, about 0.19, for each channel. A string shorter than
			// two characters, or one with non-hex digits, makes this throw.
			int rgb = Convert.ToInt32(color.Substring(2), 16);
			return new Cairo.Color(((rgb >> 16) & 0xff) / 255.0, ((rgb >> 8) & 0xff) / 255.0, (rgb & 0xff) / 255.0);
		}

		protected override bool OnExposeEvent(Gdk.EventExpose evnt)
		{
			using (Cairo.Context cr = Gdk.CairoHelper.Create(GdkWindow))
			{
				// Centres the grid in the widget's allocation. If the allocation is smaller than
				// the grid, the offset goes negative and the edges are clipped.
				int left = (Allocation.Width - COLUMNS * CELL_WIDTH) / 2;
				int top = (Allocation.Height - ROWS * CELL_HEIGHT) / 2;
				cr.SetSourceRGB(m_background.R, m_background.G, m_background.B);
				cr.Paint();
				cr.SelectFontFace("Monospace", Cairo.FontSlant.Normal, Cairo.FontWeight.Bold);
				cr.SetFontSize(CELL_HEIGHT * 0.7);
				for (int y = 0; y < ROWS; y++)
				{
					for (int x = 0; x < COLUMNS; x++)
					{
						// An inverse cell swaps the character's foreground and background colours.
						Cairo.Color back = m_inverse[x, y] ? m_charforeground : m_charbackground;
						Cairo.Color fore = m_inverse[x, y] ? m_charbackground : m_charforeground;
						double cx = left + x * CELL_WIDTH;
						double cy = top + y * CELL_HEIGHT;
						cr.SetSourceRGB(back.R, back.G, back.B);
						cr.Rectangle(cx + 1, cy + 1, CELL_WIDTH - 2, CELL_HEIGHT - 2);
						cr.Fill();
						cr.SetSourceRGB(fore.R, fore.G, fore.B);
						int code = m_codes[x, y];
						if (code >= 16 && code <= 20)
						{
							// The bar width grows in fifths of the 12-pixel inner width. Code 18
							// gives 12*3/5.0 = 7.2 pixels; code 20 fills the cell.
							cr.Rectangle(cx + 1, cy + 1, (CELL_WIDTH - 2) * (code - 15) / 5.0, CELL_HEIGHT - 2);
							cr.Fill();
						}
						else if (code > ' ')
						{
							// The text baseline sits three quarters of the way down the cell, so
							// the glyph body fits above it.
							cr.MoveTo(cx + 2, cy + CELL_HEIGHT * 0.75);
							cr.ShowText(((char)code).ToString());
						}
					}
				}
			}
			// Returning true marks the expose event as handled.
			return true;
		}
	}
}
