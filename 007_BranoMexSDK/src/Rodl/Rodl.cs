/*
 * Defines RODL entities that carry a data type, entries that pull another RODL file into the
 * owning library, a converter that trims a library down to chosen service groups, and the
 * validation error record these entities report. RodlConverter.Convert builds a fresh converter
 * and parses the stream into a RodlLibrary. It collects every allowed entity, following type
 * references, and removes the rest. It then saves the result to a new MemoryStream rewound to the
 * start. RodlUse resolves its file path while loading and, when the file exists, asks the owner
 * library to load it. ValidationError turns an error kind and an entity into readable text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl {
    #region Common
    /// <summary>
    /// Base for members that carry a DataType string, which is matched by name against types in the
    /// owner library. It validates the type name, can retarget it by name, and reads and writes it
    /// in both JSON and XML.
    /// </summary>
    public abstract class RodlTypedEntity : RodlEntity {
        private string fDatatype;
        protected RodlTypedEntity() {
            // Typed members start with an empty EntityID.
            this.EntityID = Guid.Empty;
        }
        public string DataType {
            get { return this.fDatatype; }
            set { this.fDatatype = value; }
        }
        /// <summary>
        /// Adds DataTypeNotSpecified for a null or empty type; otherwise adds DataTypeNotValid only
        /// when an owner library exists and rejects the name.
        /// </summary>
        public override void Validate(IList<ValidationError> errors, Boolean skipWarnings) {
            base.Validate(errors, skipWarnings);
            if (String.IsNullOrEmpty(this.fDatatype)) {
                errors.Add(new ValidationError(ValidationErrorType.DataTypeNotSpecified, this));
            }
            else {
                RodlLibrary library = this.OwnerLibrary;
                if (library != null && !library.IsValidType(this.fDatatype)) {
                    errors.Add(new ValidationError(ValidationErrorType.DataTypeNotValid, this, this.fDatatype));
                }
            }

            // check Name and DataType compatibility 
            if (!(this.Owner as RodlOperation != null)) {
                RodlEntity parent = this.Owner;
                if (parent != null) {
                    if (String.Compare(this.fDatatype, parent.Name, StringComparison.OrdinalIgnoreCase) == 0) {
                        errors.Add(new ValidationError(ValidationErrorType.RodlStructIsNested, this, this.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Renames only when the current type matches, ignoring case; any other type name is left
        /// as it is.
        /// </summary>
        public override void ReplaceTypeReference(string currentTypeName, string newTypeName)
        {
            if (String.Equals(currentTypeName, this.fDatatype, StringComparison.OrdinalIgnoreCase))
            {
                this.fDatatype = newTypeName;
            }
        }

        /// <summary>
        /// Reads Name, DataType, FromUsedRodlID and attributes directly, without calling the base
        /// loader.
        /// </summary>
        public override void LoadFromJson(JsonObject node) {
            this.Name = LoadStringFromJson(node, "Name");
            this.fDatatype = LoadStringFromJson(node, "DataType");
            this.FromUsedRodlId = LoadGuidFromJson(node, "FromUsedRodlID");
            this.LoadAttributesFromJson(node);
        }
        public override void SaveToJson(JsonObject node, Boolean flattenUsedRODLs) {
            this.SaveStringToJson(node, "Name", this.Name);
            this.SaveStringToJson(node, "DataType", this.fDatatype);
            // FromUsedRodlID is written only for entities taken from a used RODL, so locally
            // defined members have no such key.
            if (this.IsFromUsedRodl) {
                this.SaveGuidToJson(node, "FromUsedRodlID", this.FromUsedRodlId);
            }
            this.SaveAttributesToJson(node);
        }
        public override void LoadFromXmlNode(XmlNode node) {
            base.LoadFromXmlNode(node);
            // The current DataType is passed as the default, so a node without it keeps the
            // existing value; the result then goes through FixLegacyTypes.
            this.fDatatype = this.FixLegacyTypes(this.LoadStringFromXmlNode(node, "DataType", this.fDatatype));
        }
        public override void SaveToXmlNode(XmlNode node, Boolean flattenUsedRODLs) {
            // The flag is cleared before the base save runs, so it is already false while the base
            // writes the node.
            this.NeedGuid = false;
            base.SaveToXmlNode(node, flattenUsedRODLs);
            this.SaveStringToXmlNode(node, "DataType", this.fDatatype, false);
        }
    }
    /// <summary>
    /// Refers to another RODL file by a relative name (Rodl) and an absolute fallback
    /// (AbsoluteRodl); loading this entry also loads that file into the owner library.
    /// </summary>
    public class RodlUse : RodlEntity {
        private string fFileName;
        private string fAbsoluteRodl;
        private string fNamespace;
        private RodlInclude fIncludes;
        private Guid fUsedRodlId;
        private Boolean fLoaded;
        public RodlUse() {
            this.fIncludes = null;
            this.fUsedRodlId = Guid.Empty;
        }
        public string FileName {
            get { return this.fFileName; }
            set { this.fFileName = value; }
        }
        public string AbsoluteRodl {
            get { return this.fAbsoluteRodl; }
            set { this.fAbsoluteRodl = value; }
        }
        public string Namespace {
            get { return this.fNamespace; }
            set { this.fNamespace = value; }
        }
        public RodlInclude Includes {
            get { return this.fIncludes; }
            set { this.fIncludes = value; }
        }
        public Guid UsedRodlId {
            get { return this.fUsedRodlId; }
            set { this.fUsedRodlId = value; }
        }
        public bool IsMerged {
            // Any non-empty UsedRodlId counts as merged; this decides whether Merged and Namespace
            // are saved.
            get { return this.fUsedRodlId != Guid.Empty; }
        }
        public bool Loaded {
            get { return this.fLoaded; }
            private set { this.fLoaded = value; }
        }

        /// <summary>
        /// Reports RodlUsedFileDoesNotExist when neither path names an existing file. Any exception
        /// from the checks is reported the same way, so Validate never throws here.
        /// </summary>
        public override void Validate(IList<ValidationError> errors, Boolean skipWarnings) {
            base.Validate(errors, skipWarnings);
            try {
                if (!File.Exists(this.fFileName) && !File.Exists(this.fAbsoluteRodl)) {
                    errors.Add(new ValidationError(ValidationErrorType.RodlUsedFileDoesNotExist, this));
                }
            }
            catch (Exception) {
                errors.Add(new ValidationError(ValidationErrorType.RodlUsedFileDoesNotExist, this));
            }

        }

        /// <summary>
        /// OwnerLibrary must be set before this runs, since the path resolution and the nested load
        /// both use it.
        /// </summary>
        public override void LoadFromJson(JsonObject node) {
            this.Name = LoadStringFromJson(node, "Name");
            this.fFileName = LoadStringFromJson(node, "Rodl");
            this.fAbsoluteRodl = LoadStringFromJson(node, "AbsoluteRodl");
            this.fNamespace = LoadStringFromJson(node, "Namespace");
            this.DontApplyCodeGen = LoadBooleanFromJson(node, "DontCodeGen", false);
            this.fUsedRodlId = LoadGuidFromJson(node, "UsedRodlID");
            var json = LoadObjectFromJson(node, "Includes");
            // A missing Includes object resets Includes to null, so nothing from an earlier load
            // remains.
            if (json != null) {
                this.fIncludes = new RodlInclude();
                this.fIncludes.LoadFromJson(json);
            }
            else {
                this.fIncludes = null;
            }
            string fileName = this.fFileName;
            // Only a relative name that does not exist as given is resolved against the owner's
            // folder, after both slash kinds are turned into the platform separator. For example,
            // owner "/proj/Main.rodl" with Rodl "sub\Lib.rodl" gives "/proj/sub/Lib.rodl" on Unix.
            if (!System.IO.File.Exists(fileName) && !Path.IsPathRooted(this.fFileName) && !string.IsNullOrEmpty(this.OwnerLibrary.FileName))
            {
                string relativeName = this.fFileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                fileName = Path.Combine(Path.GetDirectoryName(this.OwnerLibrary.FileName), relativeName);
            }
            // If the resolved name still does not exist, AbsoluteRodl is tried next.
            if (!System.IO.File.Exists(fileName))
                fileName = this.fAbsoluteRodl;
            // When neither path exists, nothing is loaded and Loaded stays false; no error is
            // raised until Validate.
            if (System.IO.File.Exists(fileName)) {
                this.OwnerLibrary.LoadFromFile(fileName, this);
                this.fLoaded = true;
            }
        }
        public override void SaveToJson(JsonObject node, Boolean flattenUsedRODLs) {
            this.SaveStringToJson(node, "Name", this.Name);
            this.SaveStringToJson(node, "Rodl", this.fFileName);
            this.SaveStringToJson(node, "AbsoluteRodl", this.fAbsoluteRodl);

            // DontCodeGen is written only when true, matching the false default used on load.
            if (this.DontApplyCodeGen) {
                this.SaveBooleanToJson(node, "DontCodeGen", this.DontApplyCodeGen);
            }

            // Merged and Namespace are written only for merged entries saved with flattening,
            // while UsedRodlID is always written in JSON.
            if (this.IsMerged && flattenUsedRODLs) {
                this.SaveBooleanToJson(node, "Merged", true);
                if (!String.IsNullOrEmpty(this.fNamespace)) {
                    this.SaveStringToJson(node, "Namespace", this.fNamespace);
                }
            }
            this.SaveGuidToJson(node, "UsedRodlID", this.fUsedRodlId);
            if (this.fIncludes != null) {
                var include = new JsonObject();
                this.fIncludes.SaveToJson(include, flattenUsedRODLs);
                this.SaveObjectToJson(node, "Includes", include);
            }
        }
        public override void LoadFromXmlNode(XmlNode node) {
            base.LoadFromXmlNode(node);
            if (node["Includes"] != null) {
                this.fIncludes = new RodlInclude();
                this.fIncludes.LoadFromXmlNode(node["Includes"]);
            }
            else {
                this.fIncludes = null;
            }
            // Missing values default to "". An empty Rodl combines to the owner's folder itself,
            // which File.Exists rejects, so AbsoluteRodl is tried.
            this.fFileName = this.LoadStringFromXmlNode(node, "Rodl", "");
            this.fAbsoluteRodl = this.LoadStringFromXmlNode(node, "AbsoluteRodl", "");
            // In XML the used-RODL id is read from "UsedRodlUID", the same key the XML save
            // writes, not the JSON "UsedRodlID".
            this.fUsedRodlId = LoadGuidFromXmlNode(node, "UsedRodlUID", Guid.Empty);
            this.fNamespace = this.LoadStringFromXmlNode(node, "Namespace", "");

            // Same path resolution as in LoadFromJson: the relative name is tried against the
            // owner's folder, then AbsoluteRodl is used as the fallback.
            string fileName = this.fFileName;
            if (!System.IO.File.Exists(fileName) && !Path.IsPathRooted(this.fFileName) && !string.IsNullOrEmpty(this.OwnerLibrary.FileName))
            {
                string relativeName = this.fFileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                fileName = Path.Combine(Path.GetDirectoryName(this.OwnerLibrary.FileName), relativeName);
            }
            if (!System.IO.File.Exists(fileName))
                fileName = this.fAbsoluteRodl;
            if (System.IO.File.Exists(fileName)) {
                this.OwnerLibrary.LoadFromFile(fileName, this);
                this.fLoaded = true;
            }
        }
        public override void SaveToXmlNode(XmlNode node, Boolean flattenUsedRODLs) {
            base.SaveToXmlNode(node, flattenUsedRODLs);
            if (this.fIncludes != null) {
                this.fIncludes.SaveToXmlNode(GetOrAddElement(node, "Includes"), flattenUsedRODLs);
            }
            this.SaveStringToXmlNode(node, "Rodl", this.fFileName, true);
            this.SaveStringToXmlNode(node, "AbsoluteRodl", this.fAbsoluteRodl, true);
            // Unlike JSON, XML stores the used-RODL id only for merged entries saved with
            // flattening, together with Merged and any Namespace.
            if (this.IsMerged && flattenUsedRODLs) {
                this.SaveGuidToXmlNode(node, "UsedRodlUID", this.fUsedRodlId, false);
                this.SaveBooleanToXmlNode(node, "Merged", true, false);
                if (!String.IsNullOrEmpty(this.fNamespace)) {
                    this.SaveStringToXmlNode(node, "Namespace", this.fNamespace, true);
                }
            }
        }
    }
    #endregion Common

    #region Converter
    /// <summary>
    /// Holds per-call state: the allow and deny group lists, the library being trimmed and the set
    /// of entities to keep. Convert creates a new instance for each call, so this state never
    /// carries over between conversions.
    /// </summary>
    public sealed class RodlConverter {
        const String tag_ROServiceGroups = "ROServiceGroups";
        List<String> fAllowServiceGroups = new List<String>();
        List<String> fDenyServiceGroups = new List<String>();
        List<RodlEntity> fAllowedEntity = new List<RodlEntity>();
        RodlLibrary fRodlLibrary;
        /// <summary>
        /// Splits a comma list into allow groups and "!"-prefixed deny groups, lower-cased and
        /// without duplicates. Items are trimmed here, so "a, b" yields "b". Example: "a,!b"
        /// gives Allow {a}, Deny {b}.
        /// </summary>
        public static void SplitGroups(String serviceGroups, List<String> Allow, List<String> Deny) {
            if (!String.IsNullOrEmpty(serviceGroups)) {
                // The whole list is lower-cased before splitting, so "A,!B" and "a,!b" yield the
                // same groups, and Trim removes spaces around each item.
                var groups = serviceGroups.ToLower().Split(',').Select(b => b.Trim());
                foreach (String item in groups) {
                    if (!item.StartsWith("!")) {
                        if (!Allow.Contains(item))
                            Allow.Add(item);
                    }
                    else {
                        // Only the leading "!" is removed; an item of just "!" adds an empty deny
                        // group.
                        String newitem = item.Substring(1);
                        if (!Deny.Contains(newitem))
                            Deny.Add(newitem);
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a top-level entity passes the group filter. With no groups at all every
        /// entity passes, and entities already collected pass at once.
        /// </summary>
        private Boolean CheckEntity(RodlEntity entity) {
            if (fAllowServiceGroups.Count == 0 && fDenyServiceGroups.Count == 0)
                return true;
            if (fAllowedEntity.Contains(entity))
                return true;
            // A struct passes when its ancestor passes, so a subtype can be kept through its base
            // type's groups.
            if (entity is RodlStruct) {
                RodlEntity ancestor = (entity as RodlStruct).AncestorEntity;
                if (ancestor != null) {
                    if (CheckEntity(ancestor))
                        return true;
                }
            }

            // With allow {a} and deny {b}, an attribute of "A, c" passes because it holds every
            // allow group and no deny group. "a,b" fails because it contains b, and "c" fails
            // because it lacks a.
            if (entity.HasCustomAttributes && entity.CustomAttributes.ContainsKey(tag_ROServiceGroups)) {
                var customAttributes = entity.CustomAttributes[tag_ROServiceGroups];
                if (!String.IsNullOrEmpty(customAttributes)) {
                    var attributes = customAttributes.ToLower().Split(',').Select(b => b.Trim()).ToList();
                    if (fAllowServiceGroups != null) {
                        foreach (var item in fAllowServiceGroups)
                            if (!attributes.Contains(item))
                                return false;
                    }
                    if (fDenyServiceGroups != null) {
                        foreach (var item in fDenyServiceGroups)
                            if (attributes.Contains(item))
                                return false;
                    }
                    return true;
                }
                else {
                    // An entity with an empty or missing attribute passes only when no allow
                    // groups are set, so a deny-only filter keeps untagged entities.
                    if (fAllowServiceGroups.Count == 0)
                        return true;
                    else
                        return false;
                }
            }
            else {
                if (fAllowServiceGroups.Count == 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Adds an entity and, through recursion, every library type it refers to by name. Adding
        /// before recursing stops the Contains check from looping forever on types that refer to
        /// each other.
        /// </summary>
        private void AddtoAllowedEntity(RodlEntity entity) {
            if (!fAllowedEntity.Contains(entity)) {
                fAllowedEntity.Add(entity);

                if (entity is RodlServiceEntity) {
                    // For services, the parameter types and the result type of each operation in
                    // the default interface are followed. Names that FindEntity does not resolve
                    // are skipped.
                    var operations = (entity as RodlServiceEntity).DefaultInterface.Items;
                    if (operations != null) {
                        foreach (var op in operations) {
                            var opitem = op as RodlOperation;
                            var p = opitem.Items;
                            if (p != null) {
                                foreach (var oppitem in p) {
                                    var item = fRodlLibrary.FindEntity((oppitem as RodlParameter).DataType);
                                    if (item != null)
                                        AddtoAllowedEntity(item);
                                }
                            }
                            if (opitem.Result != null) {
                                var item = fRodlLibrary.FindEntity(opitem.Result.DataType);
                                if (item != null)
                                    AddtoAllowedEntity(item);
                            }
                        }
                    }
                }
                else if (entity is RodlStructEntity) {
                    // For struct entities, the ancestor and every field type are followed; for
                    // arrays, only the element type.
                    RodlEntity ancestor = (entity as RodlStructEntity).AncestorEntity;
                    if (ancestor != null)
                        AddtoAllowedEntity(ancestor);

                    var fields = (entity as RodlStructEntity).Items;
                    if (fields != null) {
                        foreach (var fi in fields) {
                            var item = fRodlLibrary.FindEntity((fi as RodlField).DataType);
                            if (item != null)
                                AddtoAllowedEntity(item);
                        }
                    }
                }
                else if (entity is RodlArray) {
                    var item = fRodlLibrary.FindEntity((entity as RodlArray).ElementType);
                    if (item != null)
                        AddtoAllowedEntity(item);
                }
            }            
        }

        /// <summary>
        /// Only entities reached from here or through their references are kept. Enums are never
        /// checked on their own, so an enum survives only when some kept entity refers to it.
        /// </summary>
        private void GenerateAllowedList() {
            if (fRodlLibrary.Services != null) {
                foreach (var item in fRodlLibrary.Services) {
                    if (CheckEntity(item))
                        AddtoAllowedEntity(item);
                }
            }
            if (fRodlLibrary.EventSinks != null) {
                foreach (var item in fRodlLibrary.EventSinks) {
                    if (CheckEntity(item))
                        AddtoAllowedEntity(item);
                }
            }
            if (fRodlLibrary.Exceptions != null) {
                foreach (var item in fRodlLibrary.Exceptions) {
                    // Exceptions skip the group check and are always added, so every type they
                    // refer to is kept as well.
                    AddtoAllowedEntity(item);
                }
            }
            if (fRodlLibrary.Structs != null) {
                foreach (var item in fRodlLibrary.Structs) {
                    if (CheckEntity(item))
                        AddtoAllowedEntity(item);
                }
            }
            if (fRodlLibrary.Arrays != null) {
                foreach (var item in fRodlLibrary.Arrays) {
                    if (CheckEntity(item))
                        AddtoAllowedEntity(item);
                }
            }
        }

        private Stream DoConvert(Stream stream, String serviceGroups, Boolean excludePrivateServices) {
            // Must run before GenerateAllowedList, because CheckEntity reads the group lists.
            SplitGroups(serviceGroups, fAllowServiceGroups, fDenyServiceGroups);

            fRodlLibrary = new RodlLibrary(stream);

            GenerateAllowedList();

            // Each collection is copied to an array first, so removing items does not disturb the
            // loop. Exceptions are not pruned here.
            foreach (RodlService item in fRodlLibrary.Services.ToArray())
                if (!fAllowedEntity.Contains(item) || (excludePrivateServices && item.Private))
                    fRodlLibrary.Services.Remove(item);

            foreach (RodlEventSink item in fRodlLibrary.EventSinks.ToArray())
                if (!fAllowedEntity.Contains(item))
                    fRodlLibrary.EventSinks.Remove(item);

            foreach (RodlStruct item in fRodlLibrary.Structs.ToArray())
                if (!fAllowedEntity.Contains(item))
                    fRodlLibrary.Structs.Remove(item);

            foreach (RodlArray item in fRodlLibrary.Arrays.ToArray())
                if (!fAllowedEntity.Contains(item))
                    fRodlLibrary.Arrays.Remove(item);

            foreach (RodlEnum item in fRodlLibrary.Enums.ToArray())
                if (!fAllowedEntity.Contains(item))
                    fRodlLibrary.Enums.Remove(item);

            // The result goes into a new MemoryStream, leaving the input stream alone. Position is
            // reset to 0 so the caller can read it from the start.
            stream = new MemoryStream();
            fRodlLibrary.SaveToStream(stream, true);
            stream.Position = 0;

            return stream;
        }

        public static Stream Convert(Stream stream, String serviceGroups, Boolean excludePrivateServices) {
            var library = new RodlConverter();
            return library.DoConvert(stream, serviceGroups, excludePrivateServices);
        }
        public static Stream RemovePrivateServices(Stream stream, RodlFormat? format) {
            var library = new RodlLibrary();
            library.LoadFromStream(stream);
            // Walks backwards so that RemoveAt does not shift the services still to be visited.
            for (int i = library.Services.Count - 1; i >= 0; --i) {
                if ((library.Services[i] as RodlService).Private) {
                    library.Services.RemoveAt(i);
                }
            }
            // A null format keeps whatever format the library had after loading.
            if (format != null) {
                library.Format = (RodlFormat)format;
            }
            stream = new MemoryStream();
            library.SaveToStream(stream, true);
            stream.Position = 0;
            return stream;
        }        
    }
    #endregion Converter

    #region Schema
    /// <summary>
    /// Immutable record of one validation problem: its kind, the entity it concerns and an optional
    /// extra message.
    /// </summary>
    public class ValidationError {
        private readonly ValidationErrorType fErrorType;
        private readonly string fErrorMessage;
        private readonly RodlEntity fRodlEntity;
        public ValidationErrorType ErrorType { get { return this.fErrorType; } }
        public string ErrorMessage { get { return this.fErrorMessage; } }
        public RodlEntity RodlEntity { get { return this.fRodlEntity; } }
        /// <summary>
        /// Leaves the message null, which ToString uses to choose the shorter form.
        /// </summary>
        public ValidationError(ValidationErrorType errorType, RodlEntity entity) {
            this.fErrorType = errorType;
            this.fRodlEntity = entity;
        }
        public ValidationError(ValidationErrorType errorType, RodlEntity entity, string message) {
            this.fErrorMessage = message;
            this.fErrorType = errorType;
            this.fRodlEntity = entity;
        }
        /// <summary>
        /// Field "Total" of struct "Order" with DataTypeNotValid and message "Money" yields
        /// "Order.Total (Element DataType is not valid. Money)". Without a message it yields
        /// "Order.Total (Element DataType is not valid)".
        /// </summary>
        public override string ToString() {
            return this.fErrorMessage == null
                ? String.Format("{0} ({1})", this.RodlEntityToString(), this.ErrorTypeToString())
                : String.Format("{0} ({1}. {2})", this.RodlEntityToString(), this.ErrorTypeToString(), this.fErrorMessage);
        }
        private String ErrorTypeToString() {
            switch (this.ErrorType) {
                case ValidationErrorType.RodlIdNotSpecified:
                    return "Entity Id is not specified";
                case ValidationErrorType.EntityNameNotSpecified:
                    return "Entity Name is not specified";
                case ValidationErrorType.EntityNameNotValid:
                    return "Entity Name is not valid";
                case ValidationErrorType.EntityNameNotUnique:
                    return "Entity Name is not unique";
                case ValidationErrorType.ElementNameNotUnique:
                    return "Element Name is not unique";
                case ValidationErrorType.ElementNameInSubType:
                    return "Element with the same Name already exists in the ancestor";
                case ValidationErrorType.DataTypeNotSpecified:
                    return "Element DataType is not specified";
                case ValidationErrorType.DataTypeNotValid:
                    return "Element DataType is not valid";
                case ValidationErrorType.AncestorNotValid:
                    return "Entity Ancestor Type is not valid";
                case ValidationErrorType.RodlStructIsNested:
                    return "Nested Structure";
                case ValidationErrorType.RodlCircularReference:
                    return "Circular Entity reference";
                case ValidationErrorType.RodlElementsIsEmpty:
                    return "Elements list is empty";
                case ValidationErrorType.RodlOperationsIsEmpty:
                    return "Operations list is empty";
                case ValidationErrorType.RodlUsedFileDoesNotExist:
                    return "Used RODL does not exist";
                // Kinds without their own text fall back to the enum member's name.
                default:
                    return this.ErrorType.ToString();
            }
        }
        private String RodlEntityToString() {
            // An interface owner is skipped in favour of its own owner, so an operation shows as
            // service name plus operation name rather than the interface name.
            var owner = this.RodlEntity.Owner;
            if (owner is RodlInterface)
                owner = owner.Owner;
            String ownerName = owner == null ? "" : owner.Name + ".";
            // An entity with a null Name is shown by its runtime type name instead, and an entity
            // without an owner gets no prefix.
            String localName = this.RodlEntity.Name ?? this.RodlEntity.GetType().Name;
            return ownerName + localName;
        }
    }


    #endregion Schema
}
