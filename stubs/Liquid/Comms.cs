// Stand-in for the third-party Liquid library's Comms class and its event types, written from MainPage's
// calls: it posts form values to a URI and hands the answer's body back, on the UI thread unless asked not to.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Liquid.Components
{
	/// <summary>
	/// Handles the answer to a request sent by <see cref="Comms"/>.
	/// </summary>
	public delegate void HttpResponseCompleteEventHandler(HttpResponseCompleteEventArgs e);

	/// <summary>
	/// The body of a successful answer and the tag given to <see cref="Comms.Execute"/>.
	/// </summary>
	public class HttpResponseCompleteEventArgs
	{
		public HttpResponseCompleteEventArgs(string response, object tag)
		{
			this.Response = response;
			this.Tag = tag;
		}

		public string Response { get; private set; }

		public object Tag { get; private set; }
	}

	/// <summary>
	/// One request: sends its values form-encoded with the given method and raises
	/// <see cref="ResponseComplete"/> with the answer's body. A failed request raises nothing.
	/// </summary>
	public class Comms
	{
		private static readonly HttpClient Client = new HttpClient();

		private readonly Uri _uri;
		private readonly string _method;
		private readonly bool _useNonUIThreadForCallback;
		private readonly KeyValuePair<string, string>[] _parameters;

		public Comms(Uri uri, string method, bool useNonUIThreadForCallback, params KeyValuePair<string, string>[] parameters)
		{
			_uri = uri;
			_method = method;
			_useNonUIThreadForCallback = useNonUIThreadForCallback;
			_parameters = parameters ?? new KeyValuePair<string, string>[0];
		}

		/// <summary>
		/// Raised once with the body of a successful answer.
		/// </summary>
		public event HttpResponseCompleteEventHandler ResponseComplete;

		/// <summary>
		/// Sends the request on a background task; <paramref name="tag"/> comes back in the event.
		/// </summary>
		public void Execute(object tag)
		{
			Task.Run(async () =>
			{
				string body;
				try
				{
					using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _uri))
					{
						request.Content = new FormUrlEncodedContent(_parameters);
						using (HttpResponseMessage response = await Client.SendAsync(request))
						{
							if (!response.IsSuccessStatusCode)
							{
								return;
							}
							body = await response.Content.ReadAsStringAsync();
						}
					}
				}
				catch (Exception)
				{
					return;
				}

				HttpResponseCompleteEventArgs e = new HttpResponseCompleteEventArgs(body, tag);
				if (_useNonUIThreadForCallback)
				{
					this.ResponseComplete?.Invoke(e);
				}
				else
				{
					Deployment.Current.Dispatcher.BeginInvoke(() => this.ResponseComplete?.Invoke(e));
				}
			});
		}
	}
}
