/*
 * Abstract base for whole statements; each subclass reports its statement kind through Type.
 */
namespace BranoMex.DataAbstract.Server.DASQL {
	public abstract class Query : ParsedElement {
		protected Query() {
		}

		protected Query(SourcePosition position) : base(position) {
		}
		
		protected Query(Tokenizer parser) : base(parser) {
		}
		
		public abstract QueryType Type { get; }
	}
}
