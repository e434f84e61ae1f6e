/*
 * Immutable description of one service method: the reflected MethodInfo, its published name, an
 * optional result descriptor, its parameters and an asynchronous flag. HasOutParameters is
 * computed once in the constructor from the parameter directions. DynamicServiceInvoker uses it to
 * skip the write-back loop and treats a null Result as no value to send.
 */
using System.Reflection;
using System.Linq;

namespace BranoMex.SDK.Server.CodeFirst
{
	public sealed class RodlMethodInfo
	{
		MethodInfo _method = default(MethodInfo);
		string _methodName = default(string);
		RodlParameterInfo _result = default(RodlParameterInfo);
		RodlParameterInfo[] _parameters = default(RodlParameterInfo[]);
		bool _hasOutParameters;
		bool _isAsynchronous;
		
		public RodlMethodInfo(MethodInfo method, string name, bool isAsynchronous, RodlParameterInfo result, RodlParameterInfo[] parameters)
		{
			_method = method;
			_methodName = name;
			_result = result;
			_parameters = parameters;
			// It runs after _parameters is assigned because it scans that array. A null array
			// makes Any throw, so callers must pass an empty array for a method with no
			// parameters.
			_hasOutParameters = CheckOutParameters();
			_isAsynchronous = isAsynchronous;
		}

		public MethodInfo MethodInfo
		{
			get
			{
				return _method;
			}
			}

		public string Name
		{
			get
			{
				return _methodName;
			}
			}

		public RodlParameterInfo Result
		{
			get
			{
				return _result;
			}
			}

		public RodlParameterInfo[] Parameters
		{
			get
			{
				return _parameters;
			}
			}

		public bool HasOutParameters
		{
			get
			{
				return _hasOutParameters;
			}
			}

		public bool IsAsynchronous
		{
			get
			{
				return _isAsynchronous;
			}
			}

		private bool CheckOutParameters()
		{
			// True when at least one parameter is pdOut or pdInOut; pdIn alone gives false.
			return _parameters.Any(z => (z.Direction == ParameterDirection.pdOut || z.Direction == ParameterDirection.pdInOut));
		}
	}
}
