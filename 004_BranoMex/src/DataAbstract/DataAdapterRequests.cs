using System;
using System.ComponentModel;
using BranoMex.SDK;

namespace BranoMex.DataAbstract
{
  /// <summary>
  /// Base of the requests a remote data adapter makes on the DataAbstract service; each one sets
  /// up its default method and parameters when created, and names the parameters the adapter
  /// fills and reads.
  /// </summary>
  [ToolboxItem(false)]
  public abstract class DataAdapterRequest : DynamicRequest
  {
    private readonly object fOwner;

    protected DataAdapterRequest(object owner)
    {
      fOwner = owner;
      SetupDefaultRequest();
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object Owner
    {
      get { return fOwner; }
    }

    /// <summary>
    /// Restores the standard method name and parameters.
    /// </summary>
    public new abstract void SetupDefaultRequest();

    protected static void CheckParameter(string value, string propertyName)
    {
      if (String.IsNullOrEmpty(value))
        throw new DAException("{0} must be assigned.", propertyName);
    }
  }

  /// <summary>
  /// GetSchema(aFilter): the schema, as XML text, in IncomingSchemaParameter.
  /// </summary>
  public class SchemaRequest : DataAdapterRequest
  {
    public SchemaRequest(object owner) : base(owner) { }

    public string OutgoingFilterParameter { get; set; }
    public string IncomingSchemaParameter { get; set; }

    public override void SetupDefaultRequest()
    {
      Parameters.Clear();
      OutgoingFilterParameter = Parameters.Add("aFilter", "Utf8String", ParameterDirection.In, "").Name;
      IncomingSchemaParameter = Parameters.Add("Result", "Utf8String", ParameterDirection.Result).Name;
      MethodName = "GetSchema";
    }

    protected override void Validate()
    {
      base.Validate();
      CheckParameter(IncomingSchemaParameter, "SchemaCall.IncomingSchemaParameter");
    }
  }

  /// <summary>
  /// GetData(aTableNameArray, aTableRequestInfoArray): the data packet in IncomingDataParameter.
  /// </summary>
  public class DataRequestRequest : DataAdapterRequest
  {
    public DataRequestRequest(object owner) : base(owner) { }

    public string OutgoingTableNamesParameter { get; set; }
    public string IncomingDataParameter { get; set; }

    public override void SetupDefaultRequest()
    {
      Parameters.Clear();
      OutgoingTableNamesParameter = Parameters.Add("aTableNameArray", "Utf8StringArray", ParameterDirection.In).Name;
      Parameters.Add("aTableRequestInfoArray", "TableRequestInfoArray", ParameterDirection.In);
      IncomingDataParameter = Parameters.Add("Result", "Binary", ParameterDirection.Result).Name;
      MethodName = "GetData";
    }

    protected override void Validate()
    {
      base.Validate();
      CheckParameter(IncomingDataParameter, "DataRequestCall.IncomingDataParameter");
    }
  }

  /// <summary>
  /// UpdateData(aDelta): the deltas go out in OutgoingDeltaParameter and come back, resolved, in
  /// IncomingDeltaParameter.
  /// </summary>
  public class DataUpdateRequest : DataAdapterRequest
  {
    public DataUpdateRequest(object owner) : base(owner) { }

    public string OutgoingDeltaParameter { get; set; }
    public string IncomingDeltaParameter { get; set; }

    public override void SetupDefaultRequest()
    {
      Parameters.Clear();
      OutgoingDeltaParameter = Parameters.Add("aDelta", "Binary", ParameterDirection.In).Name;
      IncomingDeltaParameter = Parameters.Add("Result", "Binary", ParameterDirection.Result).Name;
      MethodName = "UpdateData";
    }

    protected override void Validate()
    {
      base.Validate();
      CheckParameter(OutgoingDeltaParameter, "DataUpdateCall.OutgoingDeltaParameter");
      CheckParameter(IncomingDeltaParameter, "DataUpdateCall.IncomingDeltaParameter");
    }
  }
}
