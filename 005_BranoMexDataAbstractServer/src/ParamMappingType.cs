using BranoMex.DataAbstract.Server.DASQL;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Specifies which parameter mapping to use for a given set of client data.
    /// </summary>
    /// <devdoc>
    /// <para>The mapping values of either type are set in the DataAbstract.daSchema under DataAbstractSchema.DeltaProcessing.Mappings and to be used in KeyColumns, UpdateColumns, InsertColumns and DeleteColumns under Schema.DataSources.Where lists.</para>
    /// <para><list type="bullet"><item><b>NewValue</b><p>Use new values feported in initial requests.</p></item><item><b>OldValue</b><p>Use old values feported in initial requests.</p></item></list></para>
    ///	<seealso cref="Schema.DataAbstractSchema.DeltaProcessing"/>
    ///	<seealso cref="Schema.DeltaMappings"/>
    /// </devdoc>
    public enum ParamMappingType
    {
        /// <summary>
        /// Normal mode that uses new values reported in the PostData request.
        /// </summary>
        NewValue,
        /// <summary>
        /// Recovery mode that uses the old values reported in the PostData request.
        /// </summary>
        OldValue
    }
}
