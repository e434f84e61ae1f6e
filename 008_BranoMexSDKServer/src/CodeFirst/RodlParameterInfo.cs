/*
 * Describes one method parameter: the name used as its message field, its CLR type, its streaming
 * format and its direction. The setters are private, so the values are fixed once constructed. The
 * direction decides whether the value is read before the call (pdIn, pdInOut) or written back
 * afterwards (pdOut, pdInOut).
 */
using System;

namespace BranoMex.SDK.Server.CodeFirst
{
	public sealed class RodlParameterInfo {

		string _name;
		Type _type;
		StreamingFormat _format;
		ParameterDirection _direction;
		
		public RodlParameterInfo(string name, Type type, StreamingFormat format, ParameterDirection direction)
		{
			_name = name;
			_type = type;
			_format = format;
			_direction = direction;
		}

		public string Name
		{
			get
			{
				return _name;
			}
			private set
			{
				_name = value;
			}
			}

		public Type Type
		{
			get
			{
				return _type;
			}
			private set
			{
				_type = value;
			}
			}

		public StreamingFormat Format
		{
			get
			{
				return _format;
			}
			private set
			{
				_format = value;
			}
			}

		public ParameterDirection Direction
		{
			get
			{
				return _direction;
			}
			private set
			{
				_direction = value;
			}
			}
	}
}
