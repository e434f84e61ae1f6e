/*
 * A query generator that overrides nothing, so every query uses the base QueryGenerator output for
 * the given profile.
 */
namespace BranoMex.DataAbstract.Server.SqlQueryGenerator {
	internal class DefaultQueryGenerator : QueryGenerator {
		public DefaultQueryGenerator(DatabaseProfile profile) : base(profile) {}
	}
}
