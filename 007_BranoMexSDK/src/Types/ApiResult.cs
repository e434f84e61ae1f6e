/*
 * Holds a response body as bytes together with its HTTP status, content type and how a browser
 * should present it. Every constructor funnels into the five-argument one. The shorter forms
 * default to inline display with no file name, the two without a status use OK, and string content
 * is encoded as UTF-8.
 */
using System;
using BranoMex.SDK.Helpers;
using System.Net;

namespace BranoMex.SDK.Types
{
	public class ApiResult : Binary
	{
		/// <summary>
		/// The placeholders are the disposition type, then the file name in quotes.
		/// </summary>
		const String ContentDispositionTemplate = "{0}; filename=\"{1}\"";
		const String ContentDispositionInline = "inline";
		const String ContentDispositionAttachment = "attachment";

		private string _ContentType;
		private HttpStatusCode _HttpStatusCode;
		private bool _ContentIsInline;
		private String _ContentFileName;

		public ApiResult(HttpStatusCode statusCode, String contentType, string filename, bool isInline, byte[] contentBytes)
			: base(contentBytes) 
		{
			_HttpStatusCode = statusCode;
			_ContentType = contentType;
			_ContentFileName = filename;
			_ContentIsInline = isInline;
		}

		public ApiResult(HttpStatusCode statusCode, String contentType, byte[] contentBytes)
			: this(statusCode, contentType, null, true, contentBytes)
		{ }

		public ApiResult(String contentType, String content)
			: this(HttpStatusCode.OK, contentType, content)
		{ }

		public ApiResult(HttpStatusCode statusCode, String contentType, String content)
			: this(statusCode, contentType, null, true, BinHelpers.Utf8StringToBuffer(content))
		{ }

		public ApiResult(String contentType, byte[] contentBytes)
			: this(HttpStatusCode.OK, contentType, null, true, contentBytes)
		{ }

		public String ContentType
		{
			get { return _ContentType; }
			private set { _ContentType = value; }
		}

		public HttpStatusCode HttpStatusCode
		{
			get { return _HttpStatusCode; }
			private set { _HttpStatusCode = value; }
		}

		public String ContentDisposition
		{
			get
			{
				var dispo = this._ContentIsInline ? ContentDispositionInline : ContentDispositionAttachment;
				// For example, inline with file name report.pdf gives inline;
				// filename="report.pdf", while a null or empty name gives just inline or
				// attachment.
				return !String.IsNullOrEmpty(_ContentFileName) ? string.Format(ContentDispositionTemplate, dispo, _ContentFileName) : dispo;
			}
		}

		public bool ContentIsInline
		{
			get { return _ContentIsInline; }
			set { _ContentIsInline = value; }
		}

		public String ContentFileName
		{
			get { return _ContentFileName; }
			set { _ContentFileName = value; }
		}
	}
}
