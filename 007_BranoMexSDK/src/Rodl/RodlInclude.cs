/*
 * Holds one module name per target language for an include entry and maps these names to and from
 * JSON and XML. Every module starts as an empty string. The keys differ by format: JSON uses
 * ".NET" and "Toffee" where XML uses "DotNet" and "Cocoa". The JSON methods handle only the module
 * keys and never call the base class, while the XML methods run the base class first.
 */
using System;
using System.Xml;
using BranoMex.SDK.Json;

namespace BranoMex.SDK.Rodl
{
    public class RodlInclude : RodlEntity
    {
        private string delphiModule;
        private string netModule;
        private string objcModule;
        private string javaModule;
        private string javaScriptModule;
        private string toffeeModule;
        private string swiftModule;

        /// <summary>
        /// Because every field starts as an empty string, each property returns empty rather than
        /// null on a new instance before any load or assignment.
        /// </summary>
        public RodlInclude()
        {
            delphiModule = string.Empty;
            netModule = string.Empty;
            objcModule = string.Empty;
            javaModule = string.Empty;
            javaScriptModule = string.Empty;
            toffeeModule = string.Empty;
            swiftModule = String.Empty;
        }

        public string DelphiModule
        {
            get { return delphiModule; }
            set { delphiModule = value; }
        }

        public string NetModule
        {
            get { return netModule; }
            set { netModule = value; }
        }

        public string ObjCModule
        {
            get { return objcModule; }
            set { objcModule = value; }
        }

        public string JavaModule
        {
            get { return javaModule; }
            set { javaModule = value; }
        }

        public string JavaScriptModule
        {
            get { return javaScriptModule; }
            set { javaScriptModule = value; }
        }

        /// <summary>
        /// CocoaModule is the public name for the toffeeModule field; no property is named Toffee.
        /// </summary>
        public string CocoaModule
        {
            get { return toffeeModule; }
            set { toffeeModule = value; }
        }

        public string SwiftModule
        {
            get { return swiftModule; }
            set { swiftModule = value; }
        }

        /// <summary>
        /// Each module field is overwritten with whatever LoadStringFromJson returns for its key;
        /// unlike RodlGroup, no name, ID or attributes are read here.
        /// </summary>
        public override void LoadFromJson(JsonObject node)
        {
            delphiModule = LoadStringFromJson(node, "Delphi");
            netModule = LoadStringFromJson(node, ".NET");
            objcModule = LoadStringFromJson(node, "ObjC");
            javaModule = LoadStringFromJson(node, "Java");
            javaScriptModule = LoadStringFromJson(node, "JavaScript");
            toffeeModule = LoadStringFromJson(node, "Toffee");
            swiftModule = LoadStringFromJson(node, "Swift");
        }

        public override void SaveToJson(JsonObject node, bool flattenUsedRODLs)
        {
            SaveStringToJson(node, "Delphi", delphiModule);
            SaveStringToJson(node, ".NET", netModule);
            SaveStringToJson(node, "ObjC", objcModule);
            SaveStringToJson(node, "Java", javaModule);
            SaveStringToJson(node, "JavaScript", javaScriptModule);
            SaveStringToJson(node, "Toffee", toffeeModule);
            SaveStringToJson(node, "Swift", swiftModule);
        }

        public override void LoadFromXmlNode(XmlNode node)
        {
            // Base XML loading runs before the module keys are read, and each key passes an empty
            // string as its default.
            base.LoadFromXmlNode(node);
            delphiModule = LoadStringFromXmlNode(node, "Delphi", "");
			netModule = LoadStringFromXmlNode(node, "DotNet", "");
			objcModule = LoadStringFromXmlNode(node, "ObjC", "");
            javaModule = LoadStringFromXmlNode(node, "Java", "");
            javaScriptModule = LoadStringFromXmlNode(node, "JavaScript", "");
            toffeeModule = LoadStringFromXmlNode(node, "Cocoa", "");
            swiftModule = LoadStringFromXmlNode(node, "Swift", "");
            // If Cocoa yields an empty value, the Nougat key is tried, so a node that names the
            // module under Nougat still fills CocoaModule. Nougat is never written back, so a
            // resave stores that value under Cocoa.
            if (String.IsNullOrEmpty(toffeeModule)) {
                toffeeModule = LoadStringFromXmlNode(node, "Nougat", "");
            }
        }

        public override void SaveToXmlNode(XmlNode node, bool flattenUsedRODLs)
        {
            // Base data is written before the module keys, in the same key order that
            // LoadFromXmlNode reads them.
            base.SaveToXmlNode(node, flattenUsedRODLs);
            SaveStringToXmlNode(node, "Delphi", delphiModule, true);
            SaveStringToXmlNode(node, "DotNet", netModule, true);
            SaveStringToXmlNode(node, "ObjC", objcModule, true);
            SaveStringToXmlNode(node, "Java", javaModule, true);
            SaveStringToXmlNode(node, "JavaScript", javaScriptModule, true);
            SaveStringToXmlNode(node, "Cocoa", toffeeModule, true);
            SaveStringToXmlNode(node, "Swift", swiftModule, true);
        }
    }
}
