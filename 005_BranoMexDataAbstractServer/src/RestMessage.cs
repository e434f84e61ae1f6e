/*
 * Defines the contract for a REST payload format, built as a component. Subclasses write query
 * results or a delta for a schema table to a stream, read a delta back from a stream, and report
 * the content type of what they produce.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters;
using BranoMex.SDK.Server;
using BranoMex.DataAbstract;
using BranoMex.DataAbstract.Schema;
using System.Web;
using BranoMex.DataAbstract.Utils;
using BranoMex.SDK;
using BranoMex.Common;
using BranoMex.Common.Collections;
using System.Xml.Serialization;

namespace BranoMex.DataAbstract.Server {
    public abstract class RestMessage : BaseComponent {
        protected RestMessage() : base() {
        }

        /// <summary>
        /// Passes the container straight through to the BaseComponent constructor.
        /// </summary>
        protected RestMessage(System.ComponentModel.IContainer container) : base(container) {
        }

        /// <summary>
        /// Writes a result set for the given table into destination; singleRowRequested is passed
        /// to the subclass so it can shape its output for a one-row request.
        /// </summary>
        public abstract void SerializeData(SimpleDataResultEx data,
                                SchemaDataTable table,
                                Boolean singleRowRequested,
                                Stream destination);

        /// <summary>
        /// Writes a delta for the given table into destination.
        /// </summary>
        public abstract void SerializeData(SimpleDelta data,
                                SchemaDataTable table,
                                Stream destination);

        /// <summary>
        /// Reads source against the table's schema and returns the resulting delta through the out
        /// parameter; the meaning of deserializeAsNewValues is left to each subclass.
        /// </summary>
        public abstract void DeserializeData(Stream source,
                                SchemaDataTable table,
                                Boolean deserializeAsNewValues,
                                out SimpleDelta data);
        /// <summary>
        /// Reports the content type that matches what this subclass writes.
        /// </summary>
        public abstract String ContentType { get; }
    }
}
