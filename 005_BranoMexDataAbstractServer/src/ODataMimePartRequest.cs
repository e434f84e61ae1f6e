/*
 * Adapts one MIME message part into an IHttpRequest so that it can be handled like an ordinary
 * HTTP request. Create parses the part's body as a MIME message and wraps that message's part. The
 * constructor then parses the request line for method, version and URL. Header reads and writes go
 * straight to the wrapped part's headers.
 */
namespace BranoMex.DataAbstract.Server
{
	using System;
	using BranoMex.DataAbstract.OData.Mime;
	using BranoMex.SDK;
	using BranoMex.SDK.Server;

	class ODataMimePartRequest : IHttpRequest, IHttpHeader
	{
		string fRequestUrl;
		QueryString fQueryString;
		
		ODataMimePartRequest(MessagePart aMimePart)
		{
			if (aMimePart == null)
				throw new ArgumentNullException(nameof( aMimePart ));

			this.mRequest = aMimePart;
			ParseFirstLine();
		}
		
		void ParseFirstLine()
		{
			if (!String.IsNullOrEmpty(mRequest.Header.RequestLine))
			{
				var head = new BranoMex.SDK.Http.HttpHeaders();
				head.FirstHeader = mRequest.Header.RequestLine;
				head.ParseFirstLine();
				mRequestType = head.RequestType;
				mRequestVersion = head.RequestVersion;
				fRequestUrl = head.RequestPath;

				// The query string is parsed only when a URL is present, because QueryString
				// reads it from that URL.
				if (!String.IsNullOrEmpty(fRequestUrl))
					fQueryString = new QueryString(this.QueryString);
			}
		}

		/// <summary>
		/// Returns null both when no query string was parsed and when the key is absent.
		/// </summary>
		string IHttpRequest.GetQueryString(string val) => (fQueryString != null && fQueryString.ContainsKey(val)) ? fQueryString[val] : null;
		public IHttpHeader Header => this;
		
		string mRequestType;
		public string Method { get => mRequestType; private set => mRequestType = value; }
		
		string mRequestVersion;
		public string RequestVersion { get => mRequestVersion; set => mRequestVersion = value; }
		
		public string this[string aName]
		{
			get => mRequest.Header[aName];
			set => mRequest.Header[aName] = value;
		}
		
		public string TargetUrl
		{
			// Only the path is exposed, and fRequestUrl must be an absolute URL here, or the Uri
			// constructor throws.
			get => new Uri(fRequestUrl).LocalPath;
			set => throw new NotSupportedException();
		}
		
		public string ContentType
		{
			get => mRequest.Header.ContentType.ToString();
			set => mRequest.Header.ParseHeader("Content-Type", value);
		}
		
		public string QueryString
		{
			get
			{
				// Drops any fragment, then returns the text after the first question mark, with
				// question marks trimmed from both ends. For example, /a?x=1#f gives x=1, and a
				// URL without a question mark gives an empty string.
				var lUrl = fRequestUrl.Split('#')[0];
				var lIndex = lUrl.IndexOf('?');
				return lIndex < 0 ? String.Empty : lUrl.Substring(lIndex).Trim('?');
			}
		}

		
		/// <summary>
		/// The part reports no authentication and ignores any assignment to these properties.
		/// </summary>
		public bool UsesAuthentication { get => false; set { } }
		public string AuthPassword { get => null; set { } }
		public string AuthUsername { get => null; set { } }
		
		
		MessagePart mRequest;
		
		public MessagePart Request { get => mRequest; set => mRequest = value; }
		
		public static ODataMimePartRequest Create(MessagePart aPart)
		{
			var m = new MimeMessage(aPart.Body, true);
			return new ODataMimePartRequest(m.MessagePart);
		}
	}

}
