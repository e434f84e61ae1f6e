namespace BranoMex.DataAbstract {
	using System;
	using System.Data;

	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	using BranoMex.DataAbstract.Server;
	using BranoMex.DataAbstract.Schema;
	using BranoMex.DataAbstract.Linq;
	using BranoMex.DataAbstract.Mapping;
	using BranoMex.DataAbstract.Xml;
	using BranoMex.DataAbstract.Json;
	using BranoMex.DataAbstract.Expressions;
	using BranoMex.DataAbstract.Collections;

	#if COMPACTFRAMEWORK
	using BranoMex.DataAbstract.ComponentModel;
	#endif

	#if CF
	using Direction = BranoMex.DataAbstract.Mapping.ParameterDirection;
	#else
	using Direction = System.Data.ParameterDirection;
	#endif

    public enum ScriptDebugMode {
        None,
        Continuous,
        StepByStep
    }

    public interface IScriptDebugProvider {

        ScriptDebugMode DebugMode { get; set; }

        void StepInto();
        void StepOut();
        void StepOver();

        void Stop();
        void Continue();
        
        event EventHandler<ScriptFrameEnterEventArgs> DebugFrameEnter;
        event EventHandler<ScriptFrameExitEventArgs> DebugFrameExit;
        event EventHandler<ScriptTracePointEventArgs> DebugTracePoint;
        event EventHandler<ScriptUnhandledExceptionEventArgs> DebugUnhandledException;
        event EventHandler<ScriptLogEventArgs> DebugLog;

    }

    public interface IScriptDebugger {

        void Register(IScriptDebugProvider provider);
        void Unregister();

        void Attach(Guid listenerId, string[] debugFlags);
        void Detach(Guid listenerId);

        void StepInto();
        void StepOver();
        void StepOut();

        void Continue();
        void Stop();

    }

}
