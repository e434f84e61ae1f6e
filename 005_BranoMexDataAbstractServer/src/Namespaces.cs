// Namespaces that files of this assembly import but that hold no type (or none yet): declared so
// those using directives resolve.
namespace BranoMex.Data { }
namespace BranoMex.DataAbstract.Data { }
namespace BranoMex.DataAbstract.Utils { }
namespace BranoMex.DataAbstract.Storage { }
namespace BranoMex.DataAbstract.SqlParsers { }
namespace BranoMex.DataAbstract.DASQL { }
namespace BranoMex.SDK.Server.Data { }
namespace BranoMex.DataAbstract.Server.Resources { }
namespace BranoMex.DataAbstract.Server.Events { }
namespace BranoMex.DataAbstract.Server.Exceptions { }
namespace BranoMex.DataAbstract.Rtl { }
namespace BranoMex.DataAbstract.Events { }
namespace BranoMex.DataAbstract.MemoryStore { }
namespace BranoMex.DataAbstract.BusinessRules { }
namespace BranoMex.DataAbstract.Storage.Xml { }
namespace BranoMex.DataAbstract.Session { }
namespace BranoMex.DataAbstract.Runtime { }
namespace BranoMex.SDK.Diagnostics { }
