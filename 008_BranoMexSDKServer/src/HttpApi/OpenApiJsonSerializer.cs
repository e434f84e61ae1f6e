/*
 * Writes indented JSON to a stream through paired calls: Begin opens the root object, sections and
 * lists open nested objects and arrays, list items open objects inside arrays, and End closes the
 * root and flushes. Callers must nest Begin and End calls correctly, since pairing is not checked.
 * Commas come from a per-level element count: each element writes a comma when a sibling preceded
 * it, and opening a group pushes the outer count on a stack, restored on close.
 */
using System.Collections.Generic;
using System.IO;
using BranoMex.SDK.Exceptions;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Server.HttpApi
{
	public sealed class OpenApiJsonSerializer : IOpenApiSerializer
	{
		private const string DefaultContentType = "application/json; charset=utf-8;";
		private const string Indent = "  ";
		
		private readonly StreamWriter _writer;
		private readonly Stack<int> _elementCountStack;
		private int _indentLevel;
		private int _elementCount;

		public OpenApiJsonSerializer(Stream destination)
		{
			_indentLevel = 0;
			// The writer buffers output; End flushes it to the stream.
			_writer = new StreamWriter(destination);
			_elementCountStack = new Stack<int>();
			_elementCount = 0;
		}

		public string ContentType
		{
			get
			{
				return DefaultContentType;
			}
		}

		public void Begin()
		{
			_writer.Write("{");
			IncreaseIndent();
		}

		public void End()
		{
			_writer.WriteLine();
			DecreaseIndent();
			_writer.WriteLine("}");
			_writer.Flush();
		}

		public void BeginSection(string name)
		{
			BeginElementGroup(name, "{");
		}

		public void EndSection()
		{
			EndElementGroup("}");
		}

		public void WriteString(string name, string value)
		{
			// Null or empty values are omitted entirely, name included.
			if (string.IsNullOrEmpty(value))
				return;
			// EncodeString's result is written without adding extra quotes here.
			WriteValue(name, JsonTokenizer.EncodeString(value), false);
		}

		public void WriteBoolean(string name, bool value)
		{
			WriteValue(name, value ? "true" : "false", false);
		}

		public void BeginList(string name)
		{
			BeginElementGroup(name, "[");
		}

		public void EndList()
		{
			EndElementGroup("]");
		}

		public void WriteListItem(string value)
		{
			AddElementSeparator();
			WriteIndent();
			_writer.Write(JsonTokenizer.EncodeString(value));
		}

		public void BeginListItem()
		{
			// Counted as an element of the enclosing list before a fresh count starts for the
			// item's own fields.
			AddElementSeparator();
			StartElementCount();
			WriteIndent();
			_writer.Write("{");
			IncreaseIndent();
		}

		public void EndListItem()
		{
			_writer.WriteLine();
			DecreaseIndent();
			WriteIndent();
			_writer.Write("}");
			EndElementCount();
		}

		private void WriteValue(string name, string value, bool quoteValue)
		{
			AddElementSeparator();
			WriteIndent();
			_writer.Write("\"");
			_writer.Write(name);
			_writer.Write("\"");
			_writer.Write(": ");
			if (quoteValue)
				_writer.Write("\"");
			_writer.Write(value);
			if (quoteValue)
				_writer.Write("\"");
		}

		private void BeginElementGroup(string name, string bracket)
		{
			// The group counts as one element of the outer level before StartElementCount resets
			// the count for its children; swapping these would misplace commas.
			AddElementSeparator();
			StartElementCount();
			WriteIndent();
			_writer.Write("\"");
			_writer.Write(name);
			_writer.Write("\"");
			_writer.Write(": ");
			_writer.Write(bracket);
			IncreaseIndent();
		}

		public void EndElementGroup(string bracket)
		{
			// Ends the last child's line, then closes at the outer indent.
			_writer.WriteLine();
			DecreaseIndent();
			WriteIndent();
			_writer.Write(bracket);
			EndElementCount();
		}

		private void WriteIndent()
		{
			for (var i = 0; i < _indentLevel; i++)
			{
				_writer.Write(Indent);
			}
		}

		private void IncreaseIndent()
		{
			_indentLevel++;
		}

		private void DecreaseIndent()
		{
			_indentLevel--;
		}

		private void StartElementCount()
		{
			_elementCountStack.Push(_elementCount);
			_elementCount = 0;
		}

		private void EndElementCount()
		{
			// Restores the outer level's count, so the next sibling of this group gets its comma.
			_elementCount = _elementCountStack.Pop();
		}

		private void AddElementSeparator()
		{
			// First child writes only a newline; each later one writes ",\n", e.g. "type", "name",
			// "in" get commas before the second and third.
			if (_elementCount > 0)
				_writer.Write(",");
			_writer.WriteLine();
			_elementCount++;
		}
	}
}
