/*
 * Declares the trigger hooks a service exposes around delta and change processing, SQL generation,
 * errors, command execution and table-access validation.
 */
namespace BranoMex.DataAbstract.Server
{
    public interface IDataAbstractServiceEvents
    {
        void TriggerValidateDataTableAccess(ValidateSchemaObjectAccessEventArgs e);

        void TriggerBeforeProcessDelta(DeltaEventArgs e);
        
        void TriggerAfterProcessDelta(DeltaEventArgs e);
        
        void TriggerBeforeProcessChange(DeltaChangeEventArgs e);
        
        void TriggerAfterProcessChange(DeltaChangeEventArgs e);
        
        void TriggerAfterSqlGeneration(SqlGenerationEventArgs e);
        
        void TriggerProcessError(DeltaChangeErrorEventArgs e);

        /// <summary>
        /// The before and after hooks take the same ExecuteCommandArgs type, so one args object can
        /// pass through both.
        /// </summary>
        void TriggerBeforeExecuteCommand(ExecuteCommandArgs e);
        void TriggerAfterExecuteCommand(ExecuteCommandArgs e);
    }
}
