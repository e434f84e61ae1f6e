/*
 * JsonValueMapAttribute turns a "name=value,..." string into two lookups, one from property values
 * to JSON values and one back. JsonSkipRename has no members of its own.
 */
namespace BranoMex.Common.Json
{
  using System;
  using System.Collections.Specialized;
  using BranoMex.Common.Xml;
  using BranoMex.SDK.Helpers;

  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
  public class JsonSkipRename : BaseXmlAttribute
  {
    public JsonSkipRename() { }
  }
  
  [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
  public class JsonValueMapAttribute : BaseXmlAttribute
  {
    public JsonValueMapAttribute(string valueMapping)
    {
      fValuesToJson = new NameValueCollection();
      fValuesFromJson = new NameValueCollection();
      
      // Each comma-separated entry is split at '=' by SplitNameValuePair. For "On=1,Off=0",
      // MapToJson("On") gives "1" and MapFromJson("0") gives "Off".
      string[] values = valueMapping.Split(',');
      for (int i = 0; i < values.Length; i++)
      {
        string name, value;
        StringHelpers.SplitNameValuePair(values[i], '=', out name, out value);
        fValuesToJson.Add(name, value);
        // A duplicate JSON value is appended by NameValueCollection. With "a=1,b=1",
        // MapFromJson("1") returns "a,b".
        fValuesFromJson.Add(value, name);
      }
    }


    public string MapToJson(string value)
    {
      // Returns null for an unmapped value.
      return fValuesToJson[value];
    }
    
    public string MapFromJson(string value)
    {
      return fValuesFromJson[value];
    }

    private readonly NameValueCollection fValuesToJson;
    private readonly NameValueCollection fValuesFromJson;

    private string fValueList;
    /// <summary>
    /// ValueList and JsonValueList are only stored. The constructor does not fill them.
    /// </summary>
    public string ValueList
    {
      get { return fValueList; }
      set { fValueList = value; }
    }

    private string fJsonValueList;
    public string JsonValueList
    {
      get { return fJsonValueList; }
      set { fJsonValueList = value; }
    }
  }
}
