/*
 * Supplies an activator for SimpleDataAbstractService that never yields an instance. Every
 * CreateInstance call throws a ServerSetupException, so the abstract service cannot be created
 * through it.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Server;
namespace BranoMex.DataAbstract.Server {
    [Activator]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class SimpleDataAbstractService_Activator : IServiceActivator {
        public SimpleDataAbstractService_Activator() : base() {
        }
        public virtual IROService CreateInstance() {
            throw new ServerSetupException("Cannot activate abstract entity SimpleDataAbstractService");
        }
    }
} 
