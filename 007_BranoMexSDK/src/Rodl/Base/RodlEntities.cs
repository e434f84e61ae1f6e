using System;
using System.Windows.Forms;

namespace BranoMex.SDK.Rodl.Base
{
	/// <summary>
	/// Pairs an error kind with the entity it was raised for, so a view can point back at the
	/// offending item.
	/// </summary>
	public class ValidationError
	{
		private readonly ValidationErrorType fErrorType;
		private readonly RodlEntity fRodlEntity;

		public ValidationErrorType ErrorType
		{
			get {return fErrorType;}
		}

		public RodlEntity RodlEntity
		{
			get {return fRodlEntity;}
		}

		public ValidationError(ValidationErrorType errorType, RodlEntity entity)
		{
			fErrorType  = errorType;
			fRodlEntity = entity;
		}
	}

	/// <summary>
	/// Thrown by GetItemList when walking ancestors arrives back at the starting entity or at an
	/// ancestor already passed; Validate turns it into an error.
	/// </summary>
	public class RodlCircularReferenceException : Exception
	{
		public RodlCircularReferenceException(string message)
		 : base(message)
		{
		}
	}
}
