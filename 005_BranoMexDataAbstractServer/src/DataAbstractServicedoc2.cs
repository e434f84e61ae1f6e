namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Status of the database connection given in a <see cref="ConnectionOperationEventArgs"/> event.
    /// </summary>
    /// <devdoc>
    /// <para><list type="bullet"><item><b>BeforeAcquire</b><p>The database connection is about to be acquired.</p></item><item><b>AfterAcquire</b><p>The database connection is acquired.</p></item><item><b>BeforeRelease</b><p>The database connection is about to be released.</p></item><item><b>AfterRelease</b><p>The database connection is released.</p></item></list></para>
    ///	<seealso cref="ConnectionOperationEventArgs"/><seealso cref="TransactionOperationEventArgs"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeExecuteCommand"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterExecuteCommand"/>	
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeProcessDelta"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterProcessDelta"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerBeforeProcessChange"/>
    ///	<seealso cref="IDataAbstractServiceEvents.TriggerAfterProcessChange"/>
    /// </devdoc>
    public enum ConnectionStatus
    {
        /// <summary>
        /// The database connection is about to be acquired.
        /// </summary>
        BeforeAcquire,
        /// <summary>
        /// The database connection is acquired.
        /// </summary>
        AfterAcquire,
        /// <summary>
        /// The database connection is about to be released.
        /// </summary>
        BeforeRelease,
        /// <summary>
        /// The database connection is released.
        /// </summary>
        AfterRelease
    }

    /// <summary>
    /// Specifies how the server accepts PostData requests of the client.
    /// </summary>
    /// <devdoc>
    /// <para>You can specify update mode setting per data source and for the whole service in the DataAbstract.daSchema.</para>
    /// <para><list type="bullet"><item><b>WhereKeyOnly</b><p>This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on primary keys.</p></item><item><b>WhereAll</b><p>This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on all client-cached fields.</p></item><item><b>WhereKeyAndUserDefined</b><p>This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on the primary keys and user defined strings given in the daSchema file.</p></item><item><b>WhereUserDefined</b><p>This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on only the user defined strings given in the daSchema file.</p></item></list></para>
    ///	<seealso cref="IDataAbstractService.UpdateMode"/>
    ///	<seealso cref="BusinessProcessor.UpdateMode"/>
    ///	<seealso cref="Delta"/>
    /// </devdoc>
    public enum UpdateMode
    {
        /// <summary>
        /// This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on primary keys.
        /// </summary>
        WhereKeyOnly,
        /// <summary>
        /// This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on all client-cached fields.
        /// </summary>
        WhereAll,
        /// <summary>
        /// This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on the primary keys and user defined strings given in the daSchema file.
        /// </summary>
        WhereKeyAndUserDefined,
        /// <summary>
        /// This update mode uses <see cref="DataAbstractService"/> to find the matching record in the WHERE clause of the update statement based on only the user defined strings given in the daSchema file.
        /// </summary>
        WhereUserDefined,
        // the spelling CommandSqlGenerator also accepts: filters on the key, as WhereKeyOnly
        WhereChangedAll
    }
    /// <summary>
    /// Specifies which column list of the <see cref="Delta"/> object to use inside the service.
    /// </summary>
    /// <devdoc>
    /// <para><list type="bullet"><item><b>ServerRefreshedFields</b><p>Service will use the <i>Refresh Fields</i> list of <see cref="Delta"/> object that consists of fields returned by the server from previous successful PostData request. This is how Data Provider objects work. It produces the most securely handled WHERE clause on the server.</p></item><item><b>LoggedFields</b><p>Service will use the <i>Log Fields</i> list of <see cref="Delta"/> object that consists of fields returned by the client from GetData request.</p></item><item><b>AllFields</b><p>Service will use the fields collection of the DataTable object of <see cref="Delta"/> that consists of all the fields in the dataset.</p></item></list></para>
    ///	<seealso cref="Delta"/>
    ///	<seealso cref="FieldSelection"/>
    ///	<seealso cref="IDataAbstractService.FieldSelection"/>
    /// </devdoc>
    public enum FieldSelection
    {
        /// <summary>
        /// Service will use the <i>Refresh Fields</i> list of <see cref="Delta"/> object that consists of fields returned by the server from previous successful PostData request. This is how Data Provider objects work. It produces the most securely handled WHERE clause on the server.
        /// </summary>
        ServerRefreshedFields,
        /// <summary>
        /// Service will use the <i>Log Fields</i> list of <see cref="Delta"/> object that consists of fields returned by the client from GetData request.
        /// </summary>
        LoggedFields,
        /// <summary>
        /// Service will use the fields collection of the DataTable object of <see cref="Delta"/> that consists of all the fields in the dataset.
        /// </summary>
        AllFields,
        ServerRefresh = ServerRefreshedFields
    }
}
