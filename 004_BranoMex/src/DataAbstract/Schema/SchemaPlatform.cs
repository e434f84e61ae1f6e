/*
 * Enumerations for schema settings: how a statement is defined, how blob columns are stored, what
 * to do on failure, column alignment, and join kinds.
 */
using System.Data;

using BranoMex.DataAbstract.Parsing;

namespace BranoMex.DataAbstract.Schema {
	/// <summary>
	/// Statement Types
	/// </summary>
	public enum StatementType
	{
		SQL, 
		StoredProcedure,
		AutoSQL,
		Join,
		Table
	}

	/// <summary>
	/// Blob Types
	/// </summary>
	public enum BlobType
	{
		Unknown,
		Blob,
		Memo,
		OraBlob,
		OraClob,
		Timestamp,
		BlobReference,
		/// <summary>
		/// None is an alias with the same value as Unknown (0), so the two names compare equal.
		/// </summary>
		None = Unknown
	}

	/// <summary>
	/// Failure behoavior
	/// </summary>
	public enum FailureBehaviorType
	{
		RaiseException,
		LogAndContinue,
		IgnoreAndContinue
	}

	public enum AlignmentType
    {
	    LeftJustify,
	    RightJustify,
	    Center
    }

	public enum JoinTypes
	{
		Inner,
		LeftOuter,
		RightOuter,
		Cross
	}
}
