// Stand-in for the Silverlight runtime: the hosting web page (System.Windows.Browser); it records what it is asked.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
	/// <summary>The web page hosting the plugin.</summary>
	public static class HtmlPage
	{
		private static readonly HtmlWindow _window = new HtmlWindow();
		internal static readonly List<string> Requests = new List<string>();

		public static HtmlWindow Window => _window;

		internal static void Record(string request)
		{
			lock (Requests)
			{
				Requests.Add(request);
			}
		}
	}

	/// <summary>The page's window: scripts and navigation are recorded, not run.</summary>
	public sealed class HtmlWindow
	{
		internal HtmlWindow()
		{
		}

		public object Eval(string code)
		{
			HtmlPage.Record("Eval: " + code);
			return null;
		}

		public void Navigate(Uri navigateToUri)
		{
			HtmlPage.Record("Navigate: " + navigateToUri);
		}
	}
}
