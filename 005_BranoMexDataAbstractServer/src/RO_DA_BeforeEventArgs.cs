/*
 * Declares delegate types for event handlers, each taking a typed sender (DataAbstractService,
 * ServiceSchema or BusinessProcessor) and its matching event-args class. The declarations are
 * split across the Server and Schema namespaces, and each delegate is placed in the same namespace
 * as its sender type.
 */
using System.Data.Common;
using BranoMex.DataAbstract.Server.Events;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Server;
using System.Security.Principal;

namespace BranoMex.DataAbstract.Server
{
    public delegate void BeforeFindServiceSchemaEventHandler(DataAbstractService sender, BeforeFindServiceSchemaEventArgs e);
    public delegate void BeforeAcquireConnectionEventHandler(DataAbstractService sender, BeforeAcquireConnectionEventArgs e);
    public delegate void BusinessProcessorAutoCreatedEventHandler(DataAbstractService sender, BusinessProcessorAutoCreatedEventArgs e);
}

namespace BranoMex.DataAbstract.Schema
{
    public delegate void BeforeExecutingGetDataReaderEventHandler(ServiceSchema sender, BeforeExecutingGetDataReaderEventArgs e);
}

namespace BranoMex.DataAbstract.Server
{
    public delegate void BeforeGetTableDataEventHandler(BusinessProcessor sender, BeforeGetTableDataEventArgs e);
}
