/*
 * Adds two boolean options to a business-rule script, CompileOnServer and RunOnClientAndServer,
 * both true by default, and carries them through cloning along with whatever the base script
 * copies.
 */
using System;
using System.ComponentModel;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Xml;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;

namespace BranoMex.DataAbstract.Schema
{
	[Xml("Type","TDAClientBusinessRuleScript")]
	public class SchemaClientBusinessRuleScript : SchemaBusinessRuleScript
	{
		public SchemaClientBusinessRuleScript()
		{
		}

		public SchemaClientBusinessRuleScript(string name, INameChangeNotification notification=null)
			: base(name, notification)
		{
		}

		/// <summary>
		/// The field initializers must match the [DefaultValue(true)] attributes, or the declared
		/// default disagrees with the real one.
		/// </summary>
		bool mCompileOnServer = true;
		[DefaultValue(true)]
		public bool CompileOnServer
		{
			get { return mCompileOnServer; }
			set { mCompileOnServer = value; }
		}
		bool mRunOnClientAndServer = true;
		[DefaultValue(true)]
		public bool RunOnClientAndServer
		{
			get { return mRunOnClientAndServer;}
			set{ mRunOnClientAndServer = value; }
		}
		public override object Clone()
		{
			var lResult = new SchemaClientBusinessRuleScript();
			lResult.CloneFrom(this);
			return lResult;
		}
		/// <summary>
		/// The base state is copied first, then both flags; a source of another type makes the cast
		/// throw InvalidCastException.
		/// </summary>
		protected override void CloneFrom(object aSource)
		{
			base.CloneFrom(aSource);
			mCompileOnServer = ((SchemaClientBusinessRuleScript)aSource).mCompileOnServer;
			mRunOnClientAndServer = ((SchemaClientBusinessRuleScript)aSource).mRunOnClientAndServer;
		}
    }
}
