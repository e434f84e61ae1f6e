/*
 * Defines a SQL schema command that owns a server-side business-rule script, plus the named
 * collection that holds such commands. Cloning builds a new command with the parameterless
 * constructor and copies the source into it, rule script included; the collection's attributes
 * give its XML type and item names.
 */
using System;
using BranoMex.DataAbstract.Collections;
using BranoMex.DataAbstract.Xml;
using BranoMex.Common.Collections;
using BranoMex.Common.Xml;

namespace BranoMex.DataAbstract.Schema
{
    public class SchemaCommand : SQLSchemaElement
    {
		public SchemaCommand()
		{
		}
        public SchemaCommand(string name, INameChangeNotification notification=null)
            : base(name, notification)
        {
        }

        #region BusinessRulesServer

        /// <summary>
        /// The script is created with each command and is exposed without a setter, so it is never
        /// swapped; cloning copies into this instance instead.
        /// </summary>
        private SchemaBusinessRuleScript fBusinessRulesServer = new SchemaBusinessRuleScript();

        public SchemaBusinessRuleScript BusinessRulesServer { get { return fBusinessRulesServer; } }
        #endregion

        #region Cloning

        protected override void CloneFrom(object aSource)
        {
            // A source that is not a SchemaCommand makes the cast throw InvalidCastException.
            BusinessRulesServer.CloneFrom(((SchemaCommand)aSource).BusinessRulesServer);
            base.CloneFrom(aSource);
        }

        public override object Clone()
        {
            var lResult = new SchemaCommand();
            lResult.CloneFrom(this);
            return lResult;
        }
        #endregion
    }

    [Xml("Type", "TDASQLCommandCollection")]
    [XmlListOptions(typeof(SchemaCommand), XmlListGroupingOptions.GroupUnderRoot, "", XmlItemNamingOptions.UseCustomName, "Item", true)]
    [Xml("ItemClass", "TDASQLCommand")]
    public class SchemaCommandCollection : NamedSchemaCollection<SchemaCommand>
    {
        public SchemaCommandCollection()
        {
        }
        public SchemaCommandCollection(bool caseInsensitive): base(caseInsensitive)
        {
        }
    }
}
