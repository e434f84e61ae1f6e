/*
 * Holds the URL and title of one collection; ODataService writes the URL into JSON and both values
 * into Atom.
 */
namespace BranoMex.DataAbstract.Server {
	public class ODataCollection {
		private string fUrl;
		private string fTitle;

		public ODataCollection() {
		}

		public ODataCollection(string url, string title) {
			this.fUrl = url;
			this.fTitle = title;
		}

		public string Url { get => this.fUrl; set => this.fUrl = value; }

		public string Title { get => this.fTitle; set => this.fTitle = value; }
	}
}
