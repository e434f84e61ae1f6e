/*
 * Exposes the root JSON object of a JsonMessage publicly as Root.
 */
using BranoMex.SDK;
using BranoMex.SDK.Json;

namespace BranoMex.DataAbstract.Server {
	internal class JSonRestMessageHelper : JsonMessage {
		public JSonRestMessageHelper() : base() {
		}

		public JsonObject Root => RootObject;
	}
}
