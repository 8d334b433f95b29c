// Stand-in for WebBrowser, its event arguments and handlers, of the library OpenNETCF.Windows.Forms.
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public delegate void WebBrowserDocumentCompletedEventHandler(object sender, WebBrowserDocumentCompletedEventArgs e);
	public delegate void WebBrowserNavigatingEventHandler(object sender, WebBrowserNavigatingEventArgs e);
	public delegate void WebBrowserNavigatedEventHandler(object sender, WebBrowserNavigatedEventArgs e);
	public delegate void WebBrowserHotSpotEventHandler(object sender, WebBrowserHotSpotEventArgs e);

	public class WebBrowserDocumentCompletedEventArgs : EventArgs
	{
	}

	public class WebBrowserNavigatingEventArgs : EventArgs
	{
	}

	public class WebBrowserNavigatedEventArgs : EventArgs
	{
	}

	public class WebBrowserHotSpotEventArgs : EventArgs
	{
		private string url;

		public WebBrowserHotSpotEventArgs(string url)
		{
			this.url = url;
		}

		/// <summary>
		/// The address of the link that was tapped.
		/// </summary>
		public string Url
		{
			get { return url; }
		}
	}

	/// <summary>
	/// Stand-in for OpenNETCF's WebBrowser, the device's HTML renderer. A plain control: it shows
	/// the document's text, wrapped to its width, with the links in blue, and scrolls when the text
	/// is longer than the control. Setting DocumentText raises Navigating, Navigated and
	/// DocumentCompleted, and tapping a link raises HotSpot with the link's address. It does not
	/// follow links itself.
	/// </summary>
	public class WebBrowser : Panel
	{
		#region Events
		public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
		public event WebBrowserNavigatingEventHandler Navigating;
		public event WebBrowserNavigatedEventHandler Navigated;
		public event WebBrowserHotSpotEventHandler HotSpot;
		#endregion

		#region Properties
		public bool AllowNavigation
		{
			get { return allowNavigation; }
			set { allowNavigation = value; }
		}

		public string DocumentText
		{
			get { return documentText; }
			set
			{
				documentText = (value == null) ? String.Empty : value;
				if (Navigating != null)
				{
					Navigating(this, new WebBrowserNavigatingEventArgs());
				}
				ShowDocument();
				if (Navigated != null)
				{
					Navigated(this, new WebBrowserNavigatedEventArgs());
				}
				if (DocumentCompleted != null)
				{
					DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs());
				}
			}
		}
		#endregion

		#region Class Level Variables
		private const int margin = 2;
		private static readonly Regex scripts = new Regex(@"<(script|style)\b.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex anchors = new Regex(@"<a\b[^>]*?\bhref\s*=\s*[""']?([^""'\s>]*)[^>]*>(.*?)</a\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex breaks = new Regex(@"<(br|p|/p|div|/div|li|tr|h\d|/h\d)\b[^>]*>", RegexOptions.IgnoreCase);
		private static readonly Regex tags = new Regex(@"<[^>]*>");
		private static readonly Regex spaces = new Regex(@"\s+");
		private static readonly Regex tokens = new Regex(@"\n| +|[^ \n]+");
		private bool allowNavigation = true;
		private string documentText = String.Empty;
		// The document as words, runs of spaces and line ends, each with the link it belongs to.
		private ArrayList words = new ArrayList();
		#endregion

		#region Constructors
		public WebBrowser()
		{
			AutoScroll = true;
			BackColor = Color.White;
		}
		#endregion

		#region Internal Methods
		private class Word
		{
			public string Text;
			public string Url;
			public Rectangle Bounds;
		}

		// The text of an HTML fragment: runs of white space become one space, line-breaking tags a
		// line end, other tags nothing, and entities their characters.
		private static string TextOf(string html)
		{
			string text = breaks.Replace(spaces.Replace(html, " "), "\n");
			return WebUtility.HtmlDecode(tags.Replace(text, String.Empty));
		}

		private void AddWords(string text, string url)
		{
			foreach (Match token in tokens.Matches(text))
			{
				Word word = new Word();
				word.Text = token.Value;
				word.Url = url;
				words.Add(word);
			}
		}

		private void ShowDocument()
		{
			string html = scripts.Replace(documentText, String.Empty);
			words.Clear();
			int done = 0;
			foreach (Match anchor in anchors.Matches(html))
			{
				AddWords(TextOf(html.Substring(done, anchor.Index - done)), null);
				string url = WebUtility.HtmlDecode(anchor.Groups[1].Value);
				string label = TextOf(anchor.Groups[2].Value).Trim();
				AddWords((label.Length == 0) ? url : label, url);
				done = anchor.Index + anchor.Length;
			}
			AddWords(TextOf(html.Substring(done)), null);
			LayoutWords();
		}

		// Places the words in lines as wide as the control; spaces that would begin a line are
		// dropped.
		private void LayoutWords()
		{
			int width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth - margin;
			int spaceWidth = TextRenderer.MeasureText("a a", Font).Width - TextRenderer.MeasureText("aa", Font).Width;
			int x = margin, y = margin;
			foreach (Word word in words)
			{
				word.Bounds = Rectangle.Empty;
				if (word.Text == "\n")
				{
					x = margin;
					y += Font.Height;
					continue;
				}
				bool space = word.Text[0] == ' ';
				int wordWidth = space ? spaceWidth * word.Text.Length : TextRenderer.MeasureText(word.Text, Font, Size.Empty, TextFormatFlags.NoPadding).Width;
				if (x > margin && x + wordWidth > width)
				{
					x = margin;
					y += Font.Height;
				}
				if (space && x == margin)
				{
					continue;
				}
				word.Bounds = new Rectangle(x, y, wordWidth, Font.Height);
				x += wordWidth;
			}
			AutoScrollMinSize = new Size(0, y + Font.Height + margin);
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutWords();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			foreach (Word word in words)
			{
				Rectangle bounds = word.Bounds;
				bounds.Offset(AutoScrollPosition);
				if (!bounds.IsEmpty && bounds.IntersectsWith(e.ClipRectangle))
				{
					TextRenderer.DrawText(e.Graphics, word.Text, Font, bounds.Location, (word.Url == null) ? ForeColor : Color.Blue,
						TextFormatFlags.NoPadding);
				}
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			Point point = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
			foreach (Word word in words)
			{
				if (word.Url != null && word.Bounds.Contains(point))
				{
					if (HotSpot != null)
					{
						HotSpot(this, new WebBrowserHotSpotEventArgs(word.Url));
					}
					return;
				}
			}
		}
		#endregion
	}
}
