/*
 * Mutable description of one service type: its name, activator and invoker classes, an abstract
 * flag and its method descriptors. The method list is created empty by the constructor and its
 * setter is private, so methods are added to that same list rather than replacing it.
 */
using System;
using System.Collections.Generic;

namespace BranoMex.SDK.Server.CodeFirst
{
	public sealed class RodlTypeDefinition
	{
		string _name;
		Type _activatorClass;
		Type _invokerClass;
		bool _isAbstract;
		IList<RodlMethodInfo> _methods;

		public RodlTypeDefinition(string name)
		{
			_name = name;
			_isAbstract = false;
			// Never null, so callers can Add to Methods without a check.
			_methods = new List<RodlMethodInfo>();
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
			}

		public Type ActivatorClass
		{
			get
			{
				return _activatorClass;
			}
			set
			{
				_activatorClass = value;
			}
			}

		public Type InvokerClass
		{
			get
			{
				return _invokerClass;
			}
			set
			{
				_invokerClass = value;
			}
			}

		public bool IsAbstract
		{
			get
			{
				return _isAbstract;
			}
			set
			{
				_isAbstract = value;
			}
			}

		public IList<RodlMethodInfo> Methods
		{
			get
			{
				return _methods;
			}
			private set
			{
				_methods = value;
			}
			}
	}
}
