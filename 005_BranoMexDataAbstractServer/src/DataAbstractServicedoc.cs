using System;

namespace BranoMex.DataAbstract.Server
{
    public delegate void ConnectionOperationEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.ConnectionOperationEventArgs e);

    public delegate void DataAbstractServiceAfterGetSchemaEventHandler(DataAbstractService sender, DataAbstractServiceAfterGetSchemaEventArgs e);

    public delegate void DataAbstractServiceEventHandler(DataAbstractService sender, DataAbstractServiceEventArgs e);

#if !COMPACTFRAMEWORK
    /// <summary>
    /// Event that is triggered before executing a command on the database. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <devdoc>
    /// <para>Description</para>
    ///		<p>This class provides handling access for adding custom business rules like triggers and stored procedures to <see cref="DataAbstractService"/> base class.</p>
    ///		<p>If your service uses command processor, you must call <see cref="DataAbstractService.TriggerBeforeExecuteCommand"/>.</p>
    /// </devdoc>
    /// <seealso cref="DataAbstractService"/>
    public delegate void DataAbstractServiceExecuteCommandEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.DataAbstractServiceExecuteCommandEventArgs e);
#endif

    /// <summary>
    /// Event that is triggered before executing the GetData method on the database. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <devdoc>
    /// <para>Description</para>
    ///		<p>This class provides handling access for adding custom business rules like triggers and stored procedures to <see cref="DataAbstractService"/> base class.</p>
    ///		<p>If your service supports the <see cref="DataAbstractService.GetData"/> method, you must call <see cref="DataAbstractService.TriggerBeforeGetData"/>.</p>
    /// </devdoc>
    /// <seealso cref="DataAbstractService"/>
    public delegate void DataAbstractServiceGetDataEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.DataAbstractServiceGetDataEventArgs e);

    /// <summary>
    /// Event that is triggered before executing the GetSchema method on the database. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <devdoc>
    /// <para>Description</para>
    ///		<p>This class provides handling access for adding custom business rules like triggers and stored procedures to <see cref="DataAbstractService"/> base class.</p>
    ///		<p>If your service does not use <see cref="BusinessProcessor"/> and supports the <see cref="DataAbstractService.GetSchema(string)"/> or <see cref="DataAbstractService.GetSchema(BranoMex.DataAbstract.Schema.Schema)"/> methods, you must call <see cref="DataAbstractService.TriggerBeforeGetSchema"/>.</p>
    /// </devdoc>
    /// <seealso cref="DataAbstractService"/>
    public delegate void DataAbstractServiceGetSchemaEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.DataAbstractServiceGetSchemaEventArgs e);

#if !COMPACTFRAMEWORK
    /// <summary>
    /// Event that is triggered before returning XML data to the client. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <devdoc>
    /// <para>Description</para>
    ///		<p>This class provides handling access for adding custom business rules like triggers and stored procedures to <see cref="DataAbstractService"/> base class.</p>
    /// </devdoc>
    /// <seealso cref="DataAbstractService"/>
    public delegate void DataAbstractServiceReturnXmlEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.DataAbstractServiceReturnXmlEventArgs e);
#endif

    /// <summary>
    /// Event that is triggered before executing the UpdateData method on the database. 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <devdoc>
    /// <para>Description</para>
    ///		<p>This class provides handling access for adding custom business rules like triggers and stored procedures to <see cref="DataAbstractService"/> base class.</p>
    ///		<p>If your service does not use <see cref="BusinessProcessor"/> and supports the <see cref="DataAbstractService.UpdateData(BranoMex.Common.Collections.NamedObjectCollection{Delta})"/> method, you must call <see cref="DataAbstractService.TriggerBeforeUpdateData"/>.</p>
    /// </devdoc>
    /// <seealso cref="DataAbstractService"/>
    public delegate void DataAbstractServiceUpdateDataEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.DataAbstractServiceUpdateDataEventArgs e);

    public delegate void ExecuteCommandHandler(BusinessProcessor sender, ExecuteCommandArgs e);

    public delegate void SqlGenerationEventHandler(BusinessProcessor sender, SqlGenerationEventArgs e);

    public delegate void ServiceSchemaOperationEventHandler(DataAbstractService sender, ServiceSchemaOperationEventArgs e);

    public delegate void TransactionOperationEventHandler(DataAbstractService sender, BranoMex.DataAbstract.Server.TransactionOperationEventArgs e);

    /// <summary>
    /// Status of the database connection given in a <see cref="TransactionOperationEventArgs"/> event.
    /// </summary>
    /// <devdoc>
    /// <para><list type="bullet"><item><b>BeforeBegin</b><p>The database connection is about to be started.</p></item><item><b>AfterBegin</b><p>The database connection is acquired.</p></item><item><b>BeforeCommit</b><p>The database connection is about to be committed.</p></item><item><b>AfterCommit</b><p>The database connection is committed.</p></item><item><b>BeforeRollBack</b><p>The database connection is about to be released.</p></item><item><b>AfterRollBack</b><p>The database connection is released.</p></item></list></para>
    ///	<seealso cref="TransactionOperationEventArgs"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeExecuteCommand"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterExecuteCommand"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeProcessDelta"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterProcessDelta"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeProcessChange"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterProcessChange"/>
    /// </devdoc>
    public enum TransactionStatus
    {
        /// <summary>
        /// The database connection is about to be started.
        /// </summary>
        BeforeBegin,
        /// <summary>
        /// The database connection is acquired.
        /// </summary>
        AfterBegin,
        /// <summary>
        /// The database connection is about to be committed.
        /// </summary>
        BeforeCommit,
        /// <summary>
        /// The database connection is committed.
        /// </summary>
        AfterCommit,
        /// <summary>
        /// The database connection is about to be released.
        /// </summary>
        BeforeRollBack,
        /// <summary>
        /// The database connection is released.
        /// </summary>
        AfterRollBack
    }
}
