using System;
using BranoMex.Common.Collections;
using BranoMex.DataAbstract.Schema;

namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Interface into the services that support data retrieval and storage directly from code without a generated SDK proxy object (mostly "local" services)
    /// </summary>
    public interface IDataAbstractLocalServiceAccess
    {
        Schema.Schema ServiceSchema { get; }

        // The schema as the service sends it (LocalDataAdapter reads it).
        string GetSchema(string filter);
        
        void GetData(String[] tableNames, TableRequestInfo[] tableRequests, DataStreamer streamer);
        
        void UpdateData(NamedObjectCollection<Delta> deltas);

        int ExecuteCommand(String commandName, DataParameter[] parameters);

        Int32 ExecuteCommandEx(String commandName, DataParameter[] inputParameters, out DataParameter[] outputParameters);
    }
}
