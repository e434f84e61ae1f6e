/*
 * Holds a list of OData collections and writes them out as a service document in one of two
 * formats. WriteTo picks the format: ODataFormat.Json goes to WriteJson, and every other value
 * goes to WriteAtom. The JSON form carries only each collection's Url. The Atom form carries each
 * Url and Title, plus the service Title and, when set, BaseUrl. Both write straight to the given
 * stream.
 */
using System.IO;
using System.Text;
using System.Xml;
using BranoMex.SDK;

namespace BranoMex.DataAbstract.Server {
	public class ODataService : global::System.Collections.Generic.List<ODataCollection> {
		private string fBaseUrl;
		private string fTitle;

		internal void WriteJson(Stream dest) {
			var str = new JsonObject();
			var dObject = new JsonObject();
			// The shape is {"d": {"EntitySets": [url, ...]}}; with no collections the array is
			// empty.
			str.Add(new JsonString("d"), dObject);
			var es = new JsonArray();
			dObject.Add(new JsonString("EntitySets"), es);
			for (int i = 0, loopTo = this.Count - 1; i <= loopTo; i++)
				es.Add(new JsonString(this[i].Url));
			var wr = new JsonWriter(new StringBuilder(), true);
			str.Serialize(wr);
			// Encoding.GetBytes adds no byte order mark, so the stream receives only the UTF-8
			// text.
			byte[] data = Encoding.UTF8.GetBytes(wr.Writer.ToString());
			dest.Write(data, 0, data.Length);
		}

		internal void WriteAtom(Stream dest) {
			var doc = new XmlDocument();
			_ = doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			var svc = doc.CreateElement("service", "http://www.w3.org/2007/app");
			_ = doc.AppendChild(svc);
			svc.SetAttribute("xmlns:atom", "http://www.w3.org/2005/Atom");
			// A null or empty BaseUrl leaves the xml:base attribute out entirely.
			if (!string.IsNullOrEmpty(this.fBaseUrl))
				svc.SetAttribute("base", "http://www.w3.org/XML/1998/namespace", this.fBaseUrl);
			svc.SetAttribute("xmlns:app", "http://www.w3.org/2007/app");
			// svc now points at the new workspace element, so the title and the collections below
			// are nested inside the workspace, not directly under service.
			svc = svc.AppendChild(doc.CreateElement("workspace", "http://www.w3.org/2007/app")) as XmlElement;
			var title_ = doc.CreateElement("atom", "title", "http://www.w3.org/2005/Atom");
			title_.InnerText = this.fTitle;
			_ = svc.AppendChild(title_);

			for (int i = 0, loopTo = this.Count - 1; i <= loopTo; i++) {
				var el = doc.CreateElement("collection", "http://www.w3.org/2007/app");
				el.SetAttribute("href", this[i].Url);
				var title = doc.CreateElement("atom", "title", "http://www.w3.org/2005/Atom");
				title.InnerText = this[i].Title;
				_ = el.AppendChild(title);
				_ = svc.AppendChild(el);
			}

			doc.Save(dest);
		}

		public void WriteTo(Stream dest, ODataFormat format) {
			if (format == ODataFormat.Json)
				this.WriteJson(dest);
			else
				this.WriteAtom(dest);
		}

		public ODataService() : base() { }

		public ODataService(int capacity) : base(capacity) { }

		public ODataService(global::System.Collections.Generic.IEnumerable<ODataCollection> collection) : base(collection) { }

		public string BaseUrl { get => this.fBaseUrl; set => this.fBaseUrl = value; }

		public string Title { get => this.fTitle; set => this.fTitle = value; }
	}
}
