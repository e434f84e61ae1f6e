/*
 * Wraps one MIME body part that carries an embedded HTTP request, so it can be read through
 * IHttpRequest and IHttpHeader. Create parses the part's body as a MIME message, and the
 * constructor parses that message's request line into method, version and URL; the query string is
 * derived from the URL. Header reads and writes go straight to the wrapped part. The
 * authentication members report no credentials and ignore writes.
 */
using System;
using System.Collections;
using BranoMex.DataAbstract;
using BranoMex.InternetPack;
using BranoMex.InternetPack.Http;
using BranoMex.InternetPack.Messages.Mime;
using BranoMex.SDK;
using BranoMex.SDK.Server;
using System.Web;
using BranoMex.SDK.FileIO;

namespace BranoMex.DataAbstract.Server
{
	class ODataMimePartRequest : IHttpRequest, IHttpHeader
	{
		private String fMethod;
		private String fRequestVersion;
		private MessagePart aRequest;
		private String fRequestUrl;
		private QueryString fQueryString;

		#region Contructor

		private ODataMimePartRequest(MessagePart aMimePart)
		{
			if (aMimePart == null)
				throw new ArgumentNullException("aMimePart");
			aRequest = aMimePart;

			ParseFirstLine();
		}

		#endregion

		#region Utils

		private void ParseFirstLine()
		{
			// With no request line, the method, version and URL all stay null.
			if (!String.IsNullOrEmpty(aRequest.Header.RequestLine))
			{
				HttpHeaders headers = new HttpHeaders();
				headers.FirstHeader = aRequest.Header.RequestLine;
				headers.ParseFirstLine();

				fMethod = headers.RequestType;
				fRequestVersion = headers.RequestVersion;
				fRequestUrl = headers.RequestPath;
				if (!String.IsNullOrEmpty(fRequestUrl))
					fQueryString = new QueryString(QueryString);
			}

		}

		#endregion

		#region IHttpRequest Members

		String IHttpRequest.GetQueryString(String val)
		{
			// Returns null when no query string was parsed or when the key is absent.
			if (fQueryString != null && ((Hashtable)fQueryString).ContainsKey(val))
				return fQueryString[val];
			return null;
		}

		#endregion

		#region Static 

		public static ODataMimePartRequest Create(MessagePart aPart)
		{
			MimeMessage msg = new MimeMessage(aPart.Body, true);
			return new ODataMimePartRequest(msg.MessagePart);
		}

		#endregion

		#region IHttpRequest

		public IHttpHeader Header
		{
			get { return this; }
		}

		public String TargetUrl
		{
			get
			{
				// The Uri constructor is given no base here, so fRequestUrl must be an absolute
				// URL; LocalPath drops the query and the fragment.
				return new Uri(fRequestUrl).LocalPath;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public String Method
		{
			get { return fMethod; }
			private set { fMethod = value; }
		}

		public String RequestVersion
		{
			get { return fRequestVersion; }
			set { fRequestVersion = value; }
		}

		public String this[string aName]
		{
			get { return aRequest.Header[aName]; }
			set { aRequest.Header[aName] = value; }
		}

		public String ContentType
		{
			set { aRequest.Header.ParseHeader("Content-Type", value); }
			get { return aRequest.Header.ContentType.ToString(); }
		}

		public string QueryString
		{
			get
			{
				// The query follows the question mark and ends at any fragment; a relative path
				// needs no base URL.
				var lUrl = fRequestUrl.Split('#')[0];
				var lIndex = lUrl.IndexOf('?');
				// E.g. "/a?x=1#f" becomes "/a?x=1", the index is 2, and Trim leaves "x=1".
				return lIndex < 0 ? String.Empty : lUrl.Substring(lIndex).Trim('?');
			}
		}

		#endregion

		public Boolean UsesAuthentication
		{
			set {}
			get { return false; }
		}

		public String AuthPassword
		{
			set {}
			get { return null; }
		}

		public String AuthUsername
		{
			set {}
			get { return null; }
		}

		public MessagePart Request
		{
			get { return aRequest; }
			set { aRequest = value; }
		}
	}
}
