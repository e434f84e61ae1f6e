namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Specifies what to do with ongoing transactions started in service methods in <see cref="BranoMex.DataAbstract.Server.DataAbstractService"/>
    /// </summary>
    /// <devdoc>
    /// <para><list type="bullet"><item><b>Nothing</b><p>Do nothing with transactions started in service methods</p></item><item><b>Rollback</b><p>Perform Rollback for all ongoing transactions</p></item><item><b>Commit</b><p>Perform Commit for all ongoing transactions</p></item><item><b>Custom</b><p>Allow user to decide whether to commit or to rollback current transactions.</p></item><item><b>Fail</b><p>Whenever there is an ongoing transaction started in a service, immediately fail that service</p></item></list></para>
    /// </devdoc>
    public enum PoolTransactionBehaviour
    {
        /// <summary>
        /// No action
        /// </summary>
        Nothing,
        /// <summary>
        /// Always rollback
        /// </summary>
        Rollback,
        /// <summary>
        /// Always commit
        /// </summary>
        Commit,
        /// <summary>
        /// Ask the user
        /// </summary>
        Custom,
        /// <summary>
        /// Fail the call and return an exception
        /// </summary>
        Fail
    }
}
