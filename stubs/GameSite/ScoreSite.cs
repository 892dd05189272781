// Stand-in for the game's web site: answers the game's "game-actions/..." score requests from memory,
// on http://127.0.0.1 at a free port, with the XML the game reads (<scores><s user date score level/></scores>).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GameSite
{
	/// <summary>
	/// The score site, in memory. Starts listening when made; <see cref="Dispose"/> stops it.
	/// </summary>
	public sealed class ScoreSite : IDisposable
	{
		private const int Levels = 15;

		private readonly object _lock = new object();
		private readonly Dictionary<string, Best[]> _best = new Dictionary<string, Best[]>();
		private readonly HttpListener _listener;
		private int _gamePlays;

		public ScoreSite()
		{
			for (int attempt = 1; ; attempt++)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();

				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try
				{
					listener.Start();
					_listener = listener;
					this.Address = new Uri("http://127.0.0.1:" + port + "/");
					break;
				}
				catch (HttpListenerException)
				{
					listener.Close();
					if (attempt == 5)
					{
						throw;
					}
				}
			}
			Task.Run(this.Serve);
		}

		/// <summary>
		/// The site's root, e.g. http://127.0.0.1:PORT/.
		/// </summary>
		public Uri Address { get; private set; }

		/// <summary>
		/// How many game plays have been registered.
		/// </summary>
		public int GamePlays
		{
			get
			{
				lock (_lock)
				{
					return _gamePlays;
				}
			}
		}

		public void Dispose()
		{
			try
			{
				_listener.Close();
			}
			catch (Exception)
			{
				// Closing may race a request still being answered; the listener is closed either way.
			}
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => this.Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath;
				string answer = null;
				if (context.Request.HttpMethod == "POST" && path.Contains("/game-actions/"))
				{
					Dictionary<string, string> form;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						form = ParseForm(reader.ReadToEnd());
					}
					answer = this.Answer(path.Substring(path.LastIndexOf('/') + 1), form);
				}

				if (answer == null)
				{
					context.Response.StatusCode = 404;
				}
				else
				{
					byte[] body = Encoding.UTF8.GetBytes(answer);
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
				}
				context.Response.Close();
			}
			catch (Exception)
			{
				context.Response.Abort();
			}
		}

		/// <summary>
		/// The answer to the endpoint <paramref name="name"/>, or null when there is no such endpoint.
		/// </summary>
		private string Answer(string name, Dictionary<string, string> form)
		{
			lock (_lock)
			{
				if (name.EndsWith("TotalScores", StringComparison.Ordinal))
				{
					return this.TotalScores();
				}
				if (name.EndsWith("BestLevelScores", StringComparison.Ordinal))
				{
					return this.BestLevelScores();
				}
				if (name.EndsWith("BestUserScores", StringComparison.Ordinal))
				{
					return this.BestUserScores(Field(form, "username"));
				}
				if (name.EndsWith("RegisterHighscore", StringComparison.Ordinal))
				{
					this.Register(Field(form, "username"), Field(form, "score"), Field(form, "key"), Field(form, "level"));
					return this.TotalScores();
				}
				if (name.EndsWith("RegisterGamePlay", StringComparison.Ordinal))
				{
					_gamePlays++;
					return "<ok/>";
				}
				return null;
			}
		}

		/// <summary>
		/// Keeps the score as the user's best for the level when the key matches and it beats the best so far.
		/// </summary>
		private void Register(string username, string scoreText, string keyText, string levelText)
		{
			int score;
			int key;
			int level;
			if (username.Length == 0
				|| !int.TryParse(scoreText, NumberStyles.Integer, CultureInfo.InvariantCulture, out score)
				|| !int.TryParse(keyText, NumberStyles.Integer, CultureInfo.InvariantCulture, out key)
				|| !int.TryParse(levelText, NumberStyles.Integer, CultureInfo.InvariantCulture, out level)
				|| level < 1 || level > Levels)
			{
				return;
			}

			// The key the game sends with each score.
			int expected = score;
			unchecked
			{
				expected *= username.Length * 5;
			}
			expected = expected >> 3;
			if (key != expected)
			{
				return;
			}

			Best[] best;
			if (!_best.TryGetValue(username, out best))
			{
				best = new Best[Levels + 1];
				_best.Add(username, best);
			}
			if (best[level] == null || score > best[level].Score)
			{
				best[level] = new Best { Score = score, Date = DateTime.Now };
			}
		}

		private string TotalScores()
		{
			List<XElement> rows = new List<XElement>();
			var totals = _best
				.Select(pair => new
				{
					User = pair.Key,
					Total = pair.Value.Where(b => b != null).Sum(b => b.Score),
					Date = pair.Value.Where(b => b != null).Max(b => b.Date)
				})
				.OrderByDescending(t => t.Total)
				.ThenBy(t => t.User, StringComparer.Ordinal);
			foreach (var t in totals)
			{
				rows.Add(Row(t.User, t.Date, t.Total, -1));
			}
			return Scores(rows);
		}

		private string BestLevelScores()
		{
			List<XElement> rows = new List<XElement>();
			for (int level = 1; level <= Levels; level++)
			{
				string user = "";
				Best top = null;
				foreach (KeyValuePair<string, Best[]> pair in _best.OrderBy(p => p.Key, StringComparer.Ordinal))
				{
					Best b = pair.Value[level];
					if (b != null && (top == null || b.Score > top.Score || (b.Score == top.Score && b.Date < top.Date)))
					{
						top = b;
						user = pair.Key;
					}
				}
				rows.Add(top == null ? Row("", DateTime.MinValue, 0, level) : Row(user, top.Date, top.Score, level));
			}
			return Scores(rows);
		}

		private string BestUserScores(string username)
		{
			Best[] best;
			_best.TryGetValue(username, out best);
			List<XElement> rows = new List<XElement>();
			for (int level = 1; level <= Levels; level++)
			{
				Best b = best == null ? null : best[level];
				rows.Add(b == null ? Row(username, DateTime.MinValue, 0, level) : Row(username, b.Date, b.Score, level));
			}
			return Scores(rows);
		}

		private static XElement Row(string user, DateTime date, int score, int level)
		{
			return new XElement("s",
				new XAttribute("user", user),
				new XAttribute("date", date.ToString("o", CultureInfo.InvariantCulture)),
				new XAttribute("score", score.ToString(CultureInfo.InvariantCulture)),
				new XAttribute("level", level.ToString(CultureInfo.InvariantCulture)));
		}

		private static string Scores(List<XElement> rows)
		{
			return new XElement("scores", rows).ToString(SaveOptions.DisableFormatting);
		}

		private static string Field(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : "";
		}

		private static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string name = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
				string value = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
				form[name] = value;
			}
			return form;
		}

		/// <summary>
		/// A user's best score on one level and when it was made.
		/// </summary>
		private sealed class Best
		{
			public int Score;
			public DateTime Date;
		}
	}
}
