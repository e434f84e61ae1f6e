/*
 * A select item whose Reconstruct writes its Value text unchanged into the output; no constructor
 * sets Value.
 */
namespace BranoMex.DataAbstract.Server.Sql {
	public sealed class StarSelectItem : SelectItem {
		private string fValue;

		public StarSelectItem(SourcePosition aPos) : base(aPos) {
		}

		public StarSelectItem(Tokenizer aParser) : base(aParser) {
		}

		public StarSelectItem() : base() { }

		public string Value { get => this.fValue; set => this.fValue = value; }

		public override void Reconstruct(OutputOptions Output) {
			Output.Append(this.fValue);
		}
	}
}
