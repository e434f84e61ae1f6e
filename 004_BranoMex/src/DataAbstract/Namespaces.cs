// Namespaces that files of this assembly import but that hold no type here: declared
// so those using directives resolve, in the way Utils/*.cs declare BranoMex.DataAbstract.Utils.
namespace BranoMex.DataAbstract.Mapping { }
namespace BranoMex.DataAbstract.Parsing { }
namespace BranoMex.DataAbstract.Json { }
namespace BranoMex.DataAbstract.Threading { }
namespace BranoMex.DataAbstract.Script { }
namespace BranoMex.DataAbstract.Schema.EventArguments { }
namespace BranoMex.DataAbstract.SQLMacros { }
namespace BranoMex.DataAbstract.Extension { }
namespace BranoMex.DataAbstract.Constraints { }
namespace BranoMex.DataAbstract.Compression { }
namespace BranoMex.DataAbstract.Compatibility { }
namespace BranoMex.DataAbstract.Client { }
namespace BranoMex.DataAbstract.BaseClasses { }
namespace BranoMex.Forms { }
namespace BranoMex.Common.Designtime { }
namespace BranoMex.Common.AdvancedReflection.Descriptors { }
