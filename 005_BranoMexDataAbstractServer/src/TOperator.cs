/*
 * Enumerates two operator codes backed by int, starting at zero.
 */
namespace BranoMex.DataAbstract.Server {
	internal enum TOperator : int {
		opFirst = 0,

		opAdd = 1
	}
}
