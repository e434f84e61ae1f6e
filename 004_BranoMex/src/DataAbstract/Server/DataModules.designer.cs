namespace BranoMex.DataAbstract.Server {
    using BranoMex.SDK;
    using System;
    using System.Reflection;
    using System.Xml;
    
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(ColumnSorting_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class ColumnSorting : BranoMex.SDK.Types.ComplexType {
        
        private string ___FieldName;
        
        private ColumnSortDirection ___SortDirection;
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string FieldName {
            get {
                return this.___FieldName;
            }
            set {
                this.set__FieldName(value);
            }
        }
        
        public virtual ColumnSortDirection SortDirection {
            get {
                return this.___SortDirection;
            }
            set {
                this.set__SortDirection(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                this.FieldName = serializer.ReadUtf8String("FieldName");
                this.SortDirection = ((ColumnSortDirection)(serializer.Read("SortDirection", typeof(ColumnSortDirection), BranoMex.SDK.StreamingFormat.Default)));
            }
            else {
                this.FieldName = serializer.ReadUtf8String("FieldName");
                this.SortDirection = ((ColumnSortDirection)(serializer.Read("SortDirection", typeof(ColumnSortDirection), BranoMex.SDK.StreamingFormat.Default)));
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                serializer.WriteUtf8String("FieldName", this.FieldName);
                serializer.Write("SortDirection", ((object)(this.SortDirection)), typeof(ColumnSortDirection), BranoMex.SDK.StreamingFormat.Default);
            }
            else {
                serializer.WriteUtf8String("FieldName", this.FieldName);
                serializer.Write("SortDirection", ((object)(this.SortDirection)), typeof(ColumnSortDirection), BranoMex.SDK.StreamingFormat.Default);
            }
        }
        
        private void set__FieldName(string ___value___) {
            this.___FieldName = ___value___;
            this.TriggerPropertyChanged("FieldName");
        }
        
        private void set__SortDirection(ColumnSortDirection ___value___) {
            this.___SortDirection = ___value___;
            this.TriggerPropertyChanged("SortDirection");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(DataParameter_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class DataParameter : BranoMex.SDK.Types.ComplexType {
        
        private string ___Name;
        
        private object ___Value;
        
        public DataParameter() {
        }
        
        public DataParameter(string aName, System.Object aValue) : 
                this() {
            this.Name = aName;
            this.Value = aValue;
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string Name {
            get {
                return this.___Name;
            }
            set {
                this.set__Name(value);
            }
        }
        
        [StreamAs(StreamingFormat.Variant)]
        public virtual object Value {
            get {
                return this.___Value;
            }
            set {
                this.set__Value(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                this.Name = serializer.ReadUtf8String("Name");
                this.Value = serializer.ReadVariant("Value");
            }
            else {
                this.Name = serializer.ReadUtf8String("Name");
                this.Value = serializer.ReadVariant("Value");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                serializer.WriteUtf8String("Name", this.Name);
                serializer.WriteVariant("Value", this.Value);
            }
            else {
                serializer.WriteUtf8String("Name", this.Name);
                serializer.WriteVariant("Value", this.Value);
            }
        }
        
        private void set__Name(string ___value___) {
            this.___Name = ___value___;
            this.TriggerPropertyChanged("Name");
        }
        
        private void set__Value(object ___value___) {
            this.___Value = ___value___;
            this.TriggerPropertyChanged("Value");
        }
    }
    
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(NameValuePair_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class NameValuePair : BranoMex.SDK.Types.ComplexType {
        
        private string ___Name;
        
        private string ___Value;
        
        [StreamAs(StreamingFormat.WideString)]
        public virtual string Name {
            get {
                return this.___Name;
            }
            set {
                this.set__Name(value);
            }
        }
        
        [StreamAs(StreamingFormat.WideString)]
        public virtual string Value {
            get {
                return this.___Value;
            }
            set {
                this.set__Value(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                this.Name = serializer.ReadWideString("Name");
                this.Value = serializer.ReadWideString("Value");
            }
            else {
                this.Name = serializer.ReadWideString("Name");
                this.Value = serializer.ReadWideString("Value");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                serializer.WriteWideString("Name", this.Name);
                serializer.WriteWideString("Value", this.Value);
            }
            else {
                serializer.WriteWideString("Name", this.Name);
                serializer.WriteWideString("Value", this.Value);
            }
        }
        
        private void set__Name(string ___value___) {
            this.___Name = ___value___;
            this.TriggerPropertyChanged("Name");
        }
        
        private void set__Value(string ___value___) {
            this.___Value = ___value___;
            this.TriggerPropertyChanged("Value");
        }
    }
    
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(TableRequestInfo_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class TableRequestInfo : BranoMex.SDK.Types.ComplexType {
        
        private string ___UserFilter;
        
        private bool ___IncludeSchema;
        
        private DataParameter[] ___Parameters;
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string UserFilter {
            get {
                return this.___UserFilter;
            }
            set {
                this.set__UserFilter(value);
            }
        }
        
        public virtual bool IncludeSchema {
            get {
                return this.___IncludeSchema;
            }
            set {
                this.set__IncludeSchema(value);
            }
        }
        
        public virtual int MaxRecords {
            get {
                return this.___MaxRecords;
            }
            set {
                this.set__MaxRecords(value);
            }
        }
        
        public virtual DataParameter[] Parameters {
            get {
                return this.___Parameters;
            }
            set {
                this.set__Parameters(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                this.UserFilter = serializer.ReadUtf8String("UserFilter");
                this.IncludeSchema = serializer.ReadBoolean("IncludeSchema");
                this.MaxRecords = serializer.ReadInt32("MaxRecords");
                this.Parameters = ((DataParameter[])(serializer.Read("Parameters", typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default)));
            }
            else {
                this.IncludeSchema = serializer.ReadBoolean("IncludeSchema");
                this.MaxRecords = serializer.ReadInt32("MaxRecords");
                this.Parameters = ((DataParameter[])(serializer.Read("Parameters", typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default)));
                this.UserFilter = serializer.ReadUtf8String("UserFilter");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                serializer.WriteUtf8String("UserFilter", this.UserFilter);
                serializer.WriteBoolean("IncludeSchema", this.IncludeSchema);
                serializer.WriteInt32("MaxRecords", this.MaxRecords);
                serializer.Write("Parameters", ((object)(this.Parameters)), typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default);
            }
            else {
                serializer.WriteBoolean("IncludeSchema", this.IncludeSchema);
                serializer.WriteInt32("MaxRecords", this.MaxRecords);
                serializer.Write("Parameters", ((object)(this.Parameters)), typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteUtf8String("UserFilter", this.UserFilter);
            }
        }
        
        private int ___MaxRecords = -1;
        
        private void set__UserFilter(string ___value___) {
            this.___UserFilter = ___value___;
            this.TriggerPropertyChanged("UserFilter");
        }
        
        private void set__IncludeSchema(bool ___value___) {
            this.___IncludeSchema = ___value___;
            this.TriggerPropertyChanged("IncludeSchema");
        }
        
        private void set__MaxRecords(int ___value___) {
            this.___MaxRecords = ___value___;
            this.TriggerPropertyChanged("MaxRecords");
        }
        
        private void set__Parameters(DataParameter[] ___value___) {
            this.___Parameters = ___value___;
            this.TriggerPropertyChanged("Parameters");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(TableRequestInfoV5_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class TableRequestInfoV5 : TableRequestInfo {
        
        private System.Xml.XmlNode ___WhereClause;
        
        private string[] ___DynamicSelectFieldNames;
        
        private ColumnSorting ___Sorting;
        
        public virtual System.Xml.XmlNode WhereClause {
            get {
                return this.___WhereClause;
            }
            set {
                this.set__WhereClause(value);
            }
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string[] DynamicSelectFieldNames {
            get {
                return this.___DynamicSelectFieldNames;
            }
            set {
                this.set__DynamicSelectFieldNames(value);
            }
        }
        
        public virtual ColumnSorting Sorting {
            get {
                return this.___Sorting;
            }
            set {
                this.set__Sorting(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.ReadComplex(serializer);
                this.WhereClause = serializer.ReadXml("WhereClause");
                this.DynamicSelectFieldNames = ((System.String[])(serializer.Read("DynamicSelectFieldNames", typeof(System.String[]), BranoMex.SDK.StreamingFormat.UTF8String)));
                this.Sorting = ((ColumnSorting)(serializer.Read("Sorting", typeof(ColumnSorting), BranoMex.SDK.StreamingFormat.Default)));
            }
            else {
                this.DynamicSelectFieldNames = ((System.String[])(serializer.Read("DynamicSelectFieldNames", typeof(System.String[]), BranoMex.SDK.StreamingFormat.UTF8String)));
                this.IncludeSchema = serializer.ReadBoolean("IncludeSchema");
                this.MaxRecords = serializer.ReadInt32("MaxRecords");
                this.Parameters = ((DataParameter[])(serializer.Read("Parameters", typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default)));
                this.Sorting = ((ColumnSorting)(serializer.Read("Sorting", typeof(ColumnSorting), BranoMex.SDK.StreamingFormat.Default)));
                this.UserFilter = serializer.ReadUtf8String("UserFilter");
                this.WhereClause = serializer.ReadXml("WhereClause");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.WriteComplex(serializer);
                serializer.WriteXml("WhereClause", this.WhereClause);
                serializer.Write("DynamicSelectFieldNames", ((object)(this.DynamicSelectFieldNames)), typeof(System.String[]), BranoMex.SDK.StreamingFormat.UTF8String);
                serializer.Write("Sorting", ((object)(this.Sorting)), typeof(ColumnSorting), BranoMex.SDK.StreamingFormat.Default);
            }
            else {
                serializer.Write("DynamicSelectFieldNames", ((object)(this.DynamicSelectFieldNames)), typeof(System.String[]), BranoMex.SDK.StreamingFormat.UTF8String);
                serializer.WriteBoolean("IncludeSchema", this.IncludeSchema);
                serializer.WriteInt32("MaxRecords", this.MaxRecords);
                serializer.Write("Parameters", ((object)(this.Parameters)), typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default);
                serializer.Write("Sorting", ((object)(this.Sorting)), typeof(ColumnSorting), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteUtf8String("UserFilter", this.UserFilter);
                serializer.WriteXml("WhereClause", this.WhereClause);
            }
        }
        
        private void set__WhereClause(System.Xml.XmlNode ___value___) {
            this.___WhereClause = ___value___;
            this.TriggerPropertyChanged("WhereClause");
        }
        
        private void set__DynamicSelectFieldNames(string[] ___value___) {
            this.___DynamicSelectFieldNames = ___value___;
            this.TriggerPropertyChanged("DynamicSelectFieldNames");
        }

        private void set__Sorting(ColumnSorting ___value___) {
            this.___Sorting = ___value___;
            this.TriggerPropertyChanged("Sorting");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(TableRequestInfoV6_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class TableRequestInfoV6 : TableRequestInfo {
        
        private string ___Sql;
        
        [StreamAs(StreamingFormat.WideString)]
        public virtual string Sql {
            get {
                return this.___Sql;
            }
            set {
                this.set__Sql(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.ReadComplex(serializer);
                this.Sql = serializer.ReadWideString("Sql");
            }
            else {
                this.IncludeSchema = serializer.ReadBoolean("IncludeSchema");
                this.MaxRecords = serializer.ReadInt32("MaxRecords");
                this.Parameters = ((DataParameter[])(serializer.Read("Parameters", typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default)));
                this.Sql = serializer.ReadWideString("Sql");
                this.UserFilter = serializer.ReadUtf8String("UserFilter");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.WriteComplex(serializer);
                serializer.WriteWideString("Sql", this.Sql);
            }
            else {
                serializer.WriteBoolean("IncludeSchema", this.IncludeSchema);
                serializer.WriteInt32("MaxRecords", this.MaxRecords);
                serializer.Write("Parameters", ((object)(this.Parameters)), typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteWideString("Sql", this.Sql);
                serializer.WriteUtf8String("UserFilter", this.UserFilter);
            }
        }
        
        private void set__Sql(string ___value___) {
            this.___Sql = ___value___;
            this.TriggerPropertyChanged("Sql");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(TableRequestInfoV7_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class TableRequestInfoV7 : TableRequestInfo {
        
        private const int tag_orderby = 0;
        
        private const int tag_where = 1;
        
        private const int tag_select = 2;
        
        private const int tag_dasql = 3;
        
        private static readonly string[] tags = new string[] {
                "OrderBy",
                "Where",
                "Select",
                "DASQL"};
        
        public virtual NameValuePair[] AdditionalParameters {
            get {
                return this.___AdditionalParameters;
            }
            set {
                this.set__AdditionalParameters(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.ReadComplex(serializer);
                this.AdditionalParameters = ((NameValuePair[])(serializer.Read("AdditionalParameters", typeof(NameValuePair[]), BranoMex.SDK.StreamingFormat.Default)));
            }
            else {
                this.AdditionalParameters = ((NameValuePair[])(serializer.Read("AdditionalParameters", typeof(NameValuePair[]), BranoMex.SDK.StreamingFormat.Default)));
                this.IncludeSchema = serializer.ReadBoolean("IncludeSchema");
                this.MaxRecords = serializer.ReadInt32("MaxRecords");
                this.Parameters = ((DataParameter[])(serializer.Read("Parameters", typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default)));
                this.UserFilter = serializer.ReadUtf8String("UserFilter");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                base.WriteComplex(serializer);
                serializer.Write("AdditionalParameters", ((object)(this.AdditionalParameters)), typeof(NameValuePair[]), BranoMex.SDK.StreamingFormat.Default);
            }
            else {
                serializer.Write("AdditionalParameters", ((object)(this.AdditionalParameters)), typeof(NameValuePair[]), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteBoolean("IncludeSchema", this.IncludeSchema);
                serializer.WriteInt32("MaxRecords", this.MaxRecords);
                serializer.Write("Parameters", ((object)(this.Parameters)), typeof(DataParameter[]), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteUtf8String("UserFilter", this.UserFilter);
            }
        }
        
        private NameValuePair[] ___AdditionalParameters;
        
        /* HELPERS FOR HANDLING REDEFINED PROPERTIES */
        
        private NameValuePair FindParam(int tagIndex) {
            if ((this.AdditionalParameters != null)) {
                global::BranoMex.SDK.Types.ComplexType[] loc_array = this.AdditionalParameters;
                int local_len;
                if ((loc_array != null)) {
                    local_len = loc_array.Length;
                }
                else {
                    local_len = 0;
                }
                for (int local_i = 0; (local_i < local_len); local_i++) {
                    NameValuePair local_item = this.AdditionalParameters[local_i];
                    if ((string.Compare(local_item.Name, TableRequestInfoV7.tags[tagIndex], true) == 0)) {
                        return local_item;
                    }
                }
            }
            return null;
        }
        
        private void AddOrSetParam(int tagIndex, string aValue) {
            NameValuePair item = this.FindParam(tagIndex);
            if ((item != null)) {
                item.Value = aValue;
            }
            else {
                global::BranoMex.SDK.Types.ComplexType[] loc_array = this.AdditionalParameters;
                int local_len;
                if ((loc_array != null)) {
                    local_len = loc_array.Length;
                }
                else {
                    local_len = 0;
                }
                NameValuePair[] local_params = new NameValuePair[(local_len + 1)];
                global::BranoMex.SDK.Types.ComplexType[] loc_array1 = this.AdditionalParameters;
                int local_len1;
                if ((loc_array1 != null)) {
                    local_len1 = loc_array1.Length;
                }
                else {
                    local_len1 = 0;
                }
                for (int local_i = 0; (local_i < local_len1); local_i++) {
                    local_params[local_i] = this.AdditionalParameters[local_i];
                }
                global::BranoMex.SDK.Types.ComplexType[] loc_array3 = local_params;
                int local_len3;
                if ((loc_array3 != null)) {
                    local_len3 = loc_array3.Length;
                }
                else {
                    local_len3 = 0;
                }
                local_params[(local_len3 - 1)] = new NameValuePair {
                    Name = TableRequestInfoV7.tags[tagIndex],
                    Value = aValue
                };
                this.AdditionalParameters = local_params;
            }
        }
        
        private void RemoveParam(int tagIndex) {
            if ((this.AdditionalParameters != null)) {
                global::System.Collections.Generic.List<NameValuePair> local_result = new global::System.Collections.Generic.List<NameValuePair>(this.AdditionalParameters);
                for (int local_i = (local_result.Count - 1); (local_i >= 0); local_i--) {
                    if ((string.Compare(local_result[local_i].Name, TableRequestInfoV7.tags[tagIndex], true) == 0)) {
                        local_result.RemoveAt(local_i);
                    }
                }
                this.AdditionalParameters = local_result.ToArray();
            }
        }
        
        private string GetValue(int tagIndex) {
            NameValuePair local_item = this.FindParam(tagIndex);
            return (local_item?.Value ?? "");
        }
        
        private void SetValue(int tagIndex, string Value) {
            if (string.IsNullOrEmpty(Value)) {
                this.RemoveParam(tagIndex);
            }
            else {
                this.AddOrSetParam(tagIndex, Value);
            }
        }
        
        public TableRequestInfoV7() {
            this.AdditionalParameters = new NameValuePair[0];
        }
        
        public void SetDynamicSelect(string[] DynamicSelectFieldNames) {
            this.DynamicSelect = string.Join(";", DynamicSelectFieldNames);
        }
        
        public void SetWhereClause(System.Xml.XmlNode aWhereClause) {
            this.WhereClause = aWhereClause.OuterXml;
        }
        
        public void SetOrderBy(string[] Fields) {
            this.OrderBy = string.Join(";", Fields);
        }
        
        public void ClearDynamicSelect() {
            this.RemoveParam(2);
        }
        
        public void ClearWhereClause() {
            this.RemoveParam(1);
        }
        
        public void ClearOrderBy() {
            this.RemoveParam(0);
        }
        
        public void ClearDASQL() {
            this.RemoveParam(3);
        }
        
        public string DynamicSelect {
            get {
                return this.GetValue(2);
            }
            set {
                this.SetValue(2, value);
            }
        }
        
        public string WhereClause {
            get {
                return this.GetValue(1);
            }
            set {
                this.SetValue(1, value);
            }
        }
        
        public string OrderBy {
            get {
                return this.GetValue(0);
            }
            set {
                this.SetValue(0, value);
            }
        }
        
        public string DASQL {
            get {
                return this.GetValue(3);
            }
            set {
                this.SetValue(3, value);
            }
        }
        
        private void set__AdditionalParameters(NameValuePair[] ___value___) {
            this.___AdditionalParameters = ___value___;
            this.TriggerPropertyChanged("AdditionalParameters");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute(ActivatorClass=typeof(UserInfo_Activator))]
    [Serializable()]
    [Obfuscation(Exclude=true)]
    public class UserInfo : BranoMex.SDK.Types.ComplexType {
        
        private string ___SessionID;
        
        private string ___UserID;
        
        private string[] ___Privileges;
        
        private object[] ___Attributes;
        
        private BranoMex.SDK.Types.Binary ___UserData;
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string SessionID {
            get {
                return this.___SessionID;
            }
            set {
                this.set__SessionID(value);
            }
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string UserID {
            get {
                return this.___UserID;
            }
            set {
                this.set__UserID(value);
            }
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string[] Privileges {
            get {
                return this.___Privileges;
            }
            set {
                this.set__Privileges(value);
            }
        }
        
        [StreamAs(StreamingFormat.Variant)]
        public virtual object[] Attributes {
            get {
                return this.___Attributes;
            }
            set {
                this.set__Attributes(value);
            }
        }
        
        public virtual BranoMex.SDK.Types.Binary UserData {
            get {
                return this.___UserData;
            }
            set {
                this.set__UserData(value);
            }
        }
        
        public override void ReadComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                this.SessionID = serializer.ReadUtf8String("SessionID");
                this.UserID = serializer.ReadUtf8String("UserID");
                this.Privileges = ((string[])(serializer.Read("Privileges", typeof(string[]), BranoMex.SDK.StreamingFormat.UTF8String)));
                this.Attributes = ((object[])(serializer.Read("Attributes", typeof(object[]), BranoMex.SDK.StreamingFormat.Variant)));
                this.UserData = ((BranoMex.SDK.Types.Binary)(serializer.Read("UserData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
            }
            else {
                this.Attributes = ((object[])(serializer.Read("Attributes", typeof(object[]), BranoMex.SDK.StreamingFormat.Variant)));
                this.Privileges = ((string[])(serializer.Read("Privileges", typeof(string[]), BranoMex.SDK.StreamingFormat.UTF8String)));
                this.SessionID = serializer.ReadUtf8String("SessionID");
                this.UserData = ((BranoMex.SDK.Types.Binary)(serializer.Read("UserData", typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default)));
                this.UserID = serializer.ReadUtf8String("UserID");
            }
        }
        
        public override void WriteComplex(BranoMex.SDK.Serializer serializer) {
            if (serializer.RecordStrictOrder) {
                serializer.WriteUtf8String("SessionID", this.SessionID);
                serializer.WriteUtf8String("UserID", this.UserID);
                serializer.Write("Privileges", ((object)(this.Privileges)), typeof(string[]), BranoMex.SDK.StreamingFormat.UTF8String);
                serializer.Write("Attributes", ((object)(this.Attributes)), typeof(object[]), BranoMex.SDK.StreamingFormat.Variant);
                serializer.Write("UserData", ((object)(this.UserData)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
            }
            else {
                serializer.Write("Attributes", ((object)(this.Attributes)), typeof(object[]), BranoMex.SDK.StreamingFormat.Variant);
                serializer.Write("Privileges", ((object)(this.Privileges)), typeof(string[]), BranoMex.SDK.StreamingFormat.UTF8String);
                serializer.WriteUtf8String("SessionID", this.SessionID);
                serializer.Write("UserData", ((object)(this.UserData)), typeof(BranoMex.SDK.Types.Binary), BranoMex.SDK.StreamingFormat.Default);
                serializer.WriteUtf8String("UserID", this.UserID);
            }
        }
        
        private void set__SessionID(string ___value___) {
            this.___SessionID = ___value___;
            this.TriggerPropertyChanged("SessionID");
        }
        
        private void set__UserID(string ___value___) {
            this.___UserID = ___value___;
            this.TriggerPropertyChanged("UserID");
        }
        
        private void set__Privileges(string[] ___value___) {
            this.___Privileges = ___value___;
            this.TriggerPropertyChanged("Privileges");
        }
        
        private void set__Attributes(object[] ___value___) {
            this.___Attributes = ___value___;
            this.TriggerPropertyChanged("Attributes");
        }
        
        private void set__UserData(BranoMex.SDK.Types.Binary ___value___) {
            this.___UserData = ___value___;
            this.TriggerPropertyChanged("UserData");
        }
    }
    
    [BranoMex.SDK.RemotableAttribute()]
    [Obfuscation(Exclude=true)]
    public class ScriptException : BranoMex.SDK.Types.ServerException {
        
        private int line;
        
        private int column;
        
        private string eventName;
        
        private string innerStackTrace;
        
        private ScriptExceptionType type;
        
        public ScriptException(string aMessage) : 
                base(aMessage) {
        }
        
        public ScriptException(string aMessage, bool aFromServer) : 
                base(aMessage, aFromServer) {
        }
        
        public ScriptException(string aMessage, int aLine, int aColumn, string aEvent, string aInnerStackTrace, ScriptExceptionType aType) : 
                base(aMessage) {
            this.Line = aLine;
            this.Column = aColumn;
            this.Event = aEvent;
            this.InnerStackTrace = aInnerStackTrace;
            this.Type = aType;
        }
        
        public virtual int Line {
            get {
                return this.line;
            }
            set {
                this.line = value;
            }
        }
        
        public virtual int Column {
            get {
                return this.column;
            }
            set {
                this.column = value;
            }
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string Event {
            get {
                return this.eventName;
            }
            set {
                this.eventName = value;
            }
        }
        
        [StreamAs(StreamingFormat.UTF8String)]
        public virtual string InnerStackTrace {
            get {
                return this.innerStackTrace;
            }
            set {
                this.innerStackTrace = value;
            }
        }
        
        public virtual ScriptExceptionType Type {
            get {
                return this.type;
            }
            set {
                this.type = value;
            }
        }
    }
}
namespace BranoMex.DataAbstract.Server
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class ColumnSorting_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new ColumnSorting();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class DataParameter_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new DataParameter();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class NameValuePair_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new NameValuePair();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class TableRequestInfo_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new TableRequestInfo();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class TableRequestInfoV5_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new TableRequestInfoV5();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class TableRequestInfoV6_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new TableRequestInfoV6();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class TableRequestInfoV7_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new TableRequestInfoV7();
        }
    }
	
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    public class UserInfo_Activator : BranoMex.SDK.ITypeActivator
    {
        public object CreateInstance()
        {
            return new UserInfo();
        }
    }
}
