using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using BranoMex.SDK;
using BranoMex.DataAbstract.Schema;
using BranoMex.DataAbstract.Expressions;
using BranoMex.DataAbstract.Server;
using BranoMex.DataAbstract.Linq;
using BranoMex.DataAbstract.Mapping;

#if NETWINRT
using BranoMex.DataAbstract.Compat;
#endif

namespace BranoMex.DataAbstract.Linq {
    internal interface IRemoteTable : IQueryable {
        void CancelChanges();
        void MergeChanges();
        RequestData Translate(Expression expression);
        PropertyInfo[] GetPropertiesWithRelation();
    }
}
