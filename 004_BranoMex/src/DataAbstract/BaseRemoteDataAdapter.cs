/*
 * Sends data changes to a remote service and fetches its schema through three request objects that
 * share one remote service. On update, every delta is written by the DataStreamer into one Binary,
 * sent through the update request, and the reply stream is read back into the same delta objects
 * in the same order. The async pair splits this: writing and sending happen in
 * BeginInternalUpdate, and reading happens in EndInternalUpdate, with a wrapper carrying the delta
 * array between them. The schema is either returned raw or deserialized from XML and cached.
 * Failed changes are gathered into a message keyed by primary-key values.
 */
namespace BranoMex.DataAbstract
{
	#region Using directives

	using System;

	using System.Text;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;

	using BranoMex.Common;
	using BranoMex.Common.Xml;

	using BranoMex.Common.Pooling;
	using BranoMex.DataAbstract.Constraints;

	using BranoMex.DataAbstract.Schema;
	using BranoMex.SDK;
	using BranoMex.SDK.Types;
	using BranoMex.DataAbstract.Threading;
	using BranoMex.DataAbstract.Schema.EventArguments;

	#endregion

	[LicenseProvider(typeof(ROLicenseProvider)),
	Designer("BranoMex.DataAbstract.Designtime.RemoteDataAdapterDesigner, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
	public abstract class BaseRemoteDataAdapter : BaseComponent, ISupportInitialize
	{
		private License fLicense = null;

		/// <summary>
		/// Set to Updating while an update runs and back to Idle afterwards; protected so derived
		/// adapters can report their own states.
		/// </summary>
		protected RemoteAdapterStatus fStatus = RemoteAdapterStatus.Idle;

		private bool fCacheSchema = true;
		private bool fAcceptChangesDuringFill = true;
		private bool fAcceptChangesDuringUpdate = true;
		private bool fDynamicSelect = false;
		private FailureBehavior fFailureBehavior = FailureBehavior.Both;
		private bool fGetSchemaOnFirstFill = true;

		private SchemaRequest fSchemaCall;
		private DataUpdateRequest fDataUpdateCall;
		private DataRequestRequest fDataRequestCall;

		/// <summary>
		/// Filled by ReadSchema only while CacheSchema is true; FlushSchema clears it.
		/// </summary>
		Schema.Schema fSchema = null;
		private RemoteService fRemoteService;

		private DataStreamer fDataStreamer;

		public BaseRemoteDataAdapter()
		{
			// LicenseManager.Validate throws if no valid license is found. The check is made
			// against the RemoteDataAdapter type rather than the runtime type, so every subclass
			// is checked under that one type.
			fLicense = LicenseManager.Validate(typeof(RemoteDataAdapter), this);
		}

		public BaseRemoteDataAdapter(IContainer aContainer)
			: base(aContainer)
		{
			fLicense = LicenseManager.Validate(typeof(RemoteDataAdapter), this);
		}

		/// <summary>
		/// The request objects are dereferenced directly, so InitializeInstance must have created
		/// them before this setter runs.
		/// </summary>
		private void SetRemoteService(RemoteService aValue)
		{
			this.fRemoteService = aValue;
			this.DataRequestCall.RemoteService = this.fRemoteService;
			this.DataUpdateCall.RemoteService = this.fRemoteService;
			this.SchemaCall.RemoteService = this.fRemoteService;
		}

		#region ISupportInitialize Members

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}

		#endregion

		/// <summary>
		/// Call this before any method that uses DataStreamer; nothing else here checks it.
		/// </summary>
		protected void CheckReferences()
		{
			if (DataStreamer == null)
				throw new DAException("RemoteDataAdapter.DataStreamer must be assigned.");
		}

		protected override void InitializeInstance()
		{
			fSchemaCall = new SchemaRequest(this);
			fDataUpdateCall = new DataUpdateRequest(this);
			fDataRequestCall = new DataRequestRequest(this);
		}

		/// <summary>
		/// Deltas are written in array order and read back in that same order, so the reply stream
		/// must list them in matching order. A null array sends an empty stream and reads nothing
		/// back.
		/// </summary>
		protected void InternalUpdate(Delta[] aDeltasArray)
		{
			fStatus = RemoteAdapterStatus.Updating;
			try
			{
				Binary RpcWritableStreamerStream = new Binary();
				DataStreamer.InitializeStreamer(RpcWritableStreamerStream, StreamerInitialization.Write);
				try
				{
					if (aDeltasArray != null)
						for (int j = 0; j < aDeltasArray.Length; j++)
						{
							Delta delta = aDeltasArray[j];
							DataStreamer.WriteDelta(delta, fDynamicSelect);
						}
				}
				finally
				{
					// Runs in finally so a failing WriteDelta does not leave the streamer
					// initialized for writing.
					DataStreamer.FinalizeStreamer();
				}

				DataUpdateCall.ParameterByName(DataUpdateCall.OutgoingDeltaParameter).Value = RpcWritableStreamerStream;
				DataUpdateCall.MakeRequest();
				object RpcReadableStreamerStream = DataUpdateCall.ParameterByName(DataUpdateCall.IncomingDeltaParameter).Value;
				// A null reply leaves every delta unchanged.
				if (RpcReadableStreamerStream != null)
				{
					DataStreamer.InitializeStreamer(RpcReadableStreamerStream, StreamerInitialization.ReadFromBeginning);
					try
					{
						if (aDeltasArray != null)
							for (int j = 0; j < aDeltasArray.Length; j++)
							{
								Delta delta = aDeltasArray[j];
								DataStreamer.ReadDelta(delta);
							}
					}
					finally
					{
						DataStreamer.FinalizeStreamer();
					}
				}
			}
			finally
			{
				// Reached even when the request throws, so Status never stays Updating after a
				// failure.
				fStatus = RemoteAdapterStatus.Idle;
			}
		}

		/// <summary>
		/// Only the remote call is asynchronous. Serializing the deltas happens on the calling
		/// thread before this returns. Status stays Updating until EndInternalUpdate runs.
		/// </summary>
		protected IAsyncResult BeginInternalUpdate(Delta[] aDeltasArray, AsyncCallback cb, object state)
		{
			fStatus = RemoteAdapterStatus.Updating;

			IAsyncResult result;
			Binary RpcWritableStreamerStream = new Binary();
			DataStreamer.InitializeStreamer(RpcWritableStreamerStream, StreamerInitialization.Write);
			try
			{
				if (aDeltasArray != null)
					for (int j = 0; j < aDeltasArray.Length; j++)
					{
						Delta delta = aDeltasArray[j];
						DataStreamer.WriteDelta(delta, fDynamicSelect);
					}
			}
			finally
			{
				DataStreamer.FinalizeStreamer();
			}

			DataUpdateCall.ParameterByName(DataUpdateCall.OutgoingDeltaParameter).Value = RpcWritableStreamerStream;

			// The caller's callback is stored in the wrapper, and the wrapper's Callback is passed
			// to the request instead. This means the caller receives the wrapper, whose Deltas
			// EndInternalUpdate needs.
			result = new DataUpdateAsyncResult(cb) { Deltas = aDeltasArray };

			((DataUpdateAsyncResult)result).AsyncResult = DataUpdateCall.BeginMakeRequest(((DataUpdateAsyncResult)result).Callback, state);
			return result;
		}

		protected void EndInternalUpdate(IAsyncResult ar)
		{
			// Reset before EndMakeRequest, so Status is Idle even if ending the request throws.
			fStatus = RemoteAdapterStatus.Idle;


			// ar must be the DataUpdateAsyncResult returned by BeginInternalUpdate; any other
			// IAsyncResult fails the cast.
			DataUpdateCall.EndMakeRequest(((DataUpdateAsyncResult)ar).AsyncResult);

			object RpcReadableStreamerStream = DataUpdateCall.ParameterByName(DataUpdateCall.IncomingDeltaParameter).Value;
			if (RpcReadableStreamerStream != null)
			{
				DataStreamer.InitializeStreamer(RpcReadableStreamerStream, StreamerInitialization.ReadFromBeginning);
				try
				{

					if (((DataUpdateAsyncResult)ar).Deltas != null)
						for (int j = 0; j < ((DataUpdateAsyncResult)ar).Deltas.Length; j++)
						{
							Delta delta = ((DataUpdateAsyncResult)ar).Deltas[j];
							DataStreamer.ReadDelta(delta);
						}
				}
				finally
				{
					DataStreamer.FinalizeStreamer();
				}
			}
		}

		/// <summary>
		/// Returns the schema payload as raw Binary without deserializing it, unlike ReadSchema.
		/// The cast throws if the service returned another type.
		/// </summary>
		protected Binary ReadStreamerSchema()
		{
			SchemaCall.MakeRequest();
			Binary result;
			{
				var xx = SchemaCall.ParameterByName(SchemaCall.IncomingSchemaParameter);

				result = (Binary)xx.Value;

				// After this, the request parameter no longer holds the payload; only the returned
				// value refers to it.
				xx.Value = null;
			}
			return result;
		}

		/// <summary>
		/// Reads the schema.
		/// </summary>
		public Schema.Schema ReadSchema(bool aForceReRead = false)
		{
			object SchemaObject;
			Schema.Schema Result;

			// With CacheSchema false, fSchema stays null and every call repeats the remote
			// request.
			if ((fSchema == null) || aForceReRead)
			{
				SchemaCall.MakeRequest();
				SchemaObject = SchemaCall.ParameterByName(SchemaCall.IncomingSchemaParameter).Value;
				Result = new Schema.Schema();

				AdvancedXmlSerializer XmlSerializer = new AdvancedXmlSerializer();
				// Only a string payload is deserialized; any other value yields an empty Schema.
				// That empty Schema is still cached when CacheSchema is true.
				if (SchemaObject is string)
					XmlSerializer.DeserializeXml(Result, (string)SchemaObject);

				if (CacheSchema)
					fSchema = Result;
			}
			else
				Result = fSchema;

			return Result;
		}

		/// <summary>
		/// Appends every change with status Failed to aChanges and writes one line per failure to
		/// aFailureMessage. For example, with key fields Id=5 and Code null in the new values but
		/// "A" in the old values, the line is "5, A: " followed by the change message and CRLF.
		/// Capacity grows by the whole delta count, not only by the failed ones.
		/// </summary>
		protected void CheckFailures(Delta aDelta, List<DeltaChange> aChanges, StringBuilder aFailureMessage)
		{
			if (aDelta.Count > 0)
			{
				aChanges.Capacity += aDelta.Count;
				SchemaField[] PrimaryKeyFields = aDelta.Schema.Fields.GetPrimaryKeyFields();
				for (int i = 0; i < aDelta.Count; i++)
				{
					DeltaChange Change = aDelta[i];
					if (Change.Status == ChangeStatus.Failed)
					{
						aChanges.Add(Change);
						if (PrimaryKeyFields.Length > 0)
							for (int j = 0; j < PrimaryKeyFields.Length; j++)
							{
								// The new value is used first. The old value is used when the new
								// one is null, and the literal "(null)" when both are null.
								object X = Change.NewValues[PrimaryKeyFields[j].Name];
								if (X == null)
									X = Change.OldValues[PrimaryKeyFields[j].Name];
								if (X == null)
									X = "(null)";
								aFailureMessage.Append(X.ToString());
								// The last key value ends with ": " before the message; the others
								// are separated by ", ". With no key fields, the line holds only
								// the message.
								if (j == PrimaryKeyFields.Length - 1)
									aFailureMessage.Append(": ");
								else
									aFailureMessage.Append(", ");
							}
						aFailureMessage.Append(Change.Message);
						aFailureMessage.Append("\r\n");
					}
				}
			}
		}

		/// <summary>
		/// Setups the default requests.
		/// </summary>
		public void SetupDefaultRequests()
		{
			// Each request sets up its own default independently; the order has no effect on the
			// others.
			SchemaCall.SetupDefaultRequest();
			DataRequestCall.SetupDefaultRequest();
			DataUpdateCall.SetupDefaultRequest();
		}

		/// <summary>
		/// Flushes the schema.
		/// </summary>
		public void FlushSchema()
		{
			// The next ReadSchema, or Schema getter, will request the schema from the service
			// again.
			fSchema = null;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		Category("Dynamic Method Binding"),
		TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098")]
		public DataRequestRequest DataRequestCall { get { return this.fDataRequestCall; } }

		[TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098"),
		Category("Dynamic Method Binding"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public DataUpdateRequest DataUpdateCall { get { return this.fDataUpdateCall; } }

		[TypeConverter("BranoMex.SDK.Designtime.DynamicRequestInlineTypeConverter, BranoMex.DataAbstract.DesignTime, Version=6.0.39.777, Culture=neutral, PublicKeyToken=3df3cad1b7aa5098"),
		Category("Dynamic Method Binding"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public SchemaRequest SchemaCall { get { return this.fSchemaCall; } }

		[Category("Streaming")]
		public DataStreamer DataStreamer { get { return this.fDataStreamer; } set { this.fDataStreamer = value; } }

		/// <summary>
		/// Gets or sets the cache schema.
		/// </summary>
		/// <value>The cache schema.</value>
		[Category("Options"), DefaultValue(true)]
		public bool CacheSchema { get { return fCacheSchema; } set { fCacheSchema = value; } }

		/// <summary>
		/// Gets or sets the remote service.
		/// </summary>
		/// <value>The remote service.</value>
		[Category("Communication")]
		public RemoteService RemoteService { get { return this.fRemoteService; } set { SetRemoteService(value); } }

		/// <summary>
		/// Gets the schema.
		/// </summary>
		/// <value>The schema.</value>
		[Browsable(false)]
		public Schema.Schema Schema { get { return ReadSchema(false); } }

		[Browsable(false)]
		public RemoteAdapterStatus Status { get { return fStatus; } }

		[Category("Options"), DefaultValue(true)]
		public bool AcceptChangesDuringFill { get { return fAcceptChangesDuringFill; } set { fAcceptChangesDuringFill = value; } }

		[Category("Options"), DefaultValue(true)]
		public bool AcceptChangesDuringUpdate { get { return fAcceptChangesDuringUpdate; } set { fAcceptChangesDuringUpdate = value; } }

		[Category("Options"), DefaultValue(false)]
		public bool DynamicSelect { get { return fDynamicSelect; } set { fDynamicSelect = value; } }

		[Category("Options"), DefaultValue(FailureBehavior.Both)]
		public FailureBehavior FailureBehavior { get { return fFailureBehavior; } set { fFailureBehavior = value; } }

		[Category("Options"), DefaultValue(true)]
		public bool GetSchemaOnFirstFill { get { return fGetSchemaOnFirstFill; } set { fGetSchemaOnFirstFill = value; } }

		/// <summary>
		/// Forwards every IAsyncResult member to an inner result. That inner result is set either
		/// by Callback or by the setter after BeginMakeRequest returns. The forwarding members need
		/// the inner result to be set first.
		/// </summary>
		protected internal class AsyncResultWrapper : IAsyncResult
		{
			private IAsyncResult FAsyncResult;
			private AsyncCallback fCallback;

			/// <summary>
			/// The inner result is stored before the user callback runs, so the callback can pass
			/// this wrapper straight to EndInternalUpdate.
			/// </summary>
			public void Callback(IAsyncResult ar)
			{
				FAsyncResult = ar;
				if (fCallback != null)
					fCallback(this);
			}

			public AsyncResultWrapper(AsyncCallback cb)
			{
				fCallback = cb;
			}

			public IAsyncResult AsyncResult
			{
				get { return FAsyncResult; }
				set { FAsyncResult = value; }
			}

			public bool IsCompleted
			{
				get { return FAsyncResult.IsCompleted; }
			}

			public bool CompletedSynchronously
			{
				get { return FAsyncResult.CompletedSynchronously; }
			}

			public System.Threading.WaitHandle AsyncWaitHandle
			{
				get { return FAsyncResult.AsyncWaitHandle; }
			}

			public object AsyncState
			{
				get { return FAsyncResult.AsyncState; }
			}
		}

		/// <summary>
		/// Carries the delta array from BeginInternalUpdate to EndInternalUpdate so the reply can
		/// be read into the same objects.
		/// </summary>
		internal class DataUpdateAsyncResult : AsyncResultWrapper
		{
			public Delta[] Deltas;

			public DataUpdateAsyncResult(AsyncCallback cb)
				: base(cb)
			{
			}
		}
	}
}
