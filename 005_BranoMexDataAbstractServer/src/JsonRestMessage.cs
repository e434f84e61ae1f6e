/*
 * Converts DataAbstract table data to and from JSON for REST calls. WriteTable and WriteDelta
 * build a JSON value, serialize it with the shared Indent setting and write it as UTF-8 bytes to
 * the destination stream. ReadDelta parses a JSON object, or an array of objects, into a
 * SimpleDelta whose columns follow the schema table's field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BranoMex.SDK;
using BranoMex.SDK.Json;
using BranoMex.DataAbstract.Schema;
using BranoMex.SDK.Server;
using System.Text;

namespace BranoMex.DataAbstract.Server
{
	#region JsonRestMessage

	internal sealed class JsonRestMessage
	{
        public string ContentType
        {
            get { return "application/json"; }
        }

        private bool fIndent;
		public bool Indent
		{
			get { return this.fIndent; }
			set { this.fIndent = value;}
		}


		public void WriteTable(SimpleDataResultEx data, SchemaDataTable table, Boolean singleRowRequested, Stream destination)
		{
			var m = new JsonMessage();
			m.InitializeMessage(null,string.Empty, String.Empty, MessageType.Response);
			if (singleRowRequested)
			{
				// Only the first row is written, as one object rather than an array.
				m.Write("data", data[0], data[0].GetType(), StreamingFormat.DataSet);
			}
			else
			{
				m.SerializerInstance.WriteGenericArray("data", data, StreamingFormat.DataSet);
			}


			var writer = new JsonWriter(new StringBuilder(128),fIndent);
			// Only the root object's value at index 1 is serialized, so the stream gets that value
			// and not the whole message object.
			m.RootObject.GetValue(1).Serialize(writer);
			var value = Encoding.UTF8.GetBytes(writer.Writer.ToString());
			destination.Write(value, 0, value.Length);
		}

		public SimpleDelta ReadDelta(Stream source, SchemaDataTable table, Boolean deserializeAsNewValues)
		{
			// The whole stream is read into a string; a byte order mark, if present, overrides the
			// UTF-8 default.
			var tokenizer = new JsonTokenizer(new StreamReader(source, Encoding.UTF8, true).ReadToEnd());
			JsonBaseObject json;
			// Input that starts with an array is parsed as an array of rows. Any other input is
			// parsed as one object.
			if (tokenizer.Token == JsonTokenKind.ArrayStart)
				json = new JsonArray();
			else
				json = new JsonObject();
			json.Deserialize(tokenizer);

			var res = new SimpleDelta();
			res.TableName = table.Name;
			res.Fields = new string[table.Fields.Count];
			for (int i = 0; i < table.Fields.Count; i++)
			{
				res.Fields[i] = table.Fields[i].Name;
			}
			var rows = new List<SimpleDeltaChange>();
			// A single object is treated as a one-row array, so the loop runs once.
			for(int i=0;i<((json is JsonArray) ? (json as JsonArray).Count : 1);i++)
			{
				var o = (json is JsonArray) ? (json as JsonArray)[i] as JsonObject : json as JsonObject;

				var dc = new SimpleDeltaChange();
				rows.Add(dc);
				if (deserializeAsNewValues)
					dc.NewValues = new string[table.Fields.Count];
				else
					dc.OldValues = new string[table.Fields.Count];

				for (int j = 0; j < table.Fields.Count; j++)
				{
					// Fields missing from the JSON stay null in the row, as do values that are
					// neither a JsonString nor a JsonNumber.
					int index = o.IndexOfTextKey(table.Fields[j].Name);
					if (index == -1)
						continue; //no value (nil)
					JsonBaseObject jo = o.GetValue(index);
					string sv;
					if (jo is JsonString)
						sv = (jo as JsonString).Value;
					else if (jo is JsonNumber)
					{
						// Invariant formatting keeps 1.5 as "1.5" even where the server culture
						// uses a decimal comma.
						if ((jo as JsonNumber).Value is decimal)
							sv = (jo as JsonNumber).AsDecimal.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
						else
							sv = (jo as JsonNumber).AsDouble.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
					} 
					else
						sv = null;
					if (deserializeAsNewValues)
						dc.NewValues[j] = sv;
					else
						dc.OldValues[j] = sv;
				}
			}
			res.Rows = rows.ToArray();

			return res;
		}

        public void WriteDelta(SimpleDelta data, SchemaDataTable table, Stream destination)
        {
            // An empty delta writes nothing to the destination.
            if (data == null || data.Rows.Length == 0)
                return;

            JsonBaseObject msg = null;
            for (int rowNo = 0; rowNo < (data.Rows == null  ? 0 : data.Rows.Length); rowNo++)
            {
                var r = new JsonObject();
                var row = data.Rows[rowNo];
                for (int i = 0; i < (data.Fields == null ? 0 : data.Fields.Length); i++)
                {


                    // Only new values are written; null becomes JSON null and every other value a
                    // JSON string.
                    var value = row.NewValues[i];
                    if (value == null)
                        r.Add(new JsonString(data.Fields[i]), new JsonNull());
                    else
                        r.Add(new JsonString(data.Fields[i]), new JsonString(value));
                }

                // One row yields a bare object; a second row wraps both rows in an array, and
                // later rows are appended to it.
                if (msg == null)
                    msg = r;
                else if (msg is JsonArray)
                    (msg as JsonArray).Add(r);
                else
                    msg = new JsonArray(new JsonBaseObject[] { msg, r });
            }

            var writer = new JsonWriter(new StringBuilder(128), fIndent);
            msg.Serialize(writer);
            var buffer = Encoding.UTF8.GetBytes(writer.Writer.ToString());
            destination.Write(buffer, 0, buffer.Length);
        }
    }

    #endregion
}
