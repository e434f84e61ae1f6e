#define _COMPLETEINFO
using System.Linq.Expressions;
using BranoMex.DataAbstract.Utils;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Schema;
using System.Xml.Serialization;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Linq;
using BranoMex.SDK;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Mapping;
using BranoMex.DataAbstract.Collections;

namespace BranoMex.DataAbstract.Utils
{
}
