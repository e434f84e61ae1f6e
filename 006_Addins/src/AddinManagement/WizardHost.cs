/*
 * Finds a wizard type by reflection, drives its page navigation, and generates project output from
 * its template folder. ValidateNames must run first: it locates and instantiates the wizard,
 * caches the type per template id, and calls Init to read page metadata. After that, ResolveState
 * steps through pages, and Reset, Execute and TryApply call optional wizard methods. TryApply
 * walks the template folder recursively, filters and renames entries by `$`-conditions in their
 * names, evaluates `{##IF}` blocks in text files, applies token substitutions, and appends
 * FileItem and FolderItem results to the caller's list. IsReady drops the wizard instance and
 * type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace AddinManagement
{
    #region WizardHost

    // ReSharper disable once MemberCanBePrivate.Global
    internal class WizardHost : IProjectTemplate
    {
        /// <summary>
        /// Static, so a type found for a template id is reused by every WizardHost in the
        /// AppDomain. Later lookups skip the assembly scan and only create a new instance.
        /// </summary>
        private static readonly IDictionary<string, Type> WizardCache = new Dictionary<string, Type>();
        private object _wizardInstance;
        private Type _wizardType;
        private MethodInfo _nextWizardScreenMethod;
        private string _firstPageName;
        private Stack<string> _navigationTrace;
        private string _currentPageName;
        private string _lastPageName;
        private IDictionary<string, Type> _pagesMapping;
        /// <summary>
        /// Set only while TryApply walks the template folder, then cleared again in its finally
        /// block.
        /// </summary>
        private IList<IProductInfo> _FilesOutput;
        /// <summary>
        /// Filled by TryApply and read by the name filter and the `{##IF}` evaluator. Entries are
        /// matched exactly, including their leading `$`.
        /// </summary>
        private List<string> _defines;
        private IDictionary<string, string> _substitutions;
        private bool _isFirstPage;
        private bool _isLastPage;
        private IDictionary<string, string> _wizardKeys;

        public WizardHost(IDictionary<string, string> wizardKeys)
        {
            _wizardKeys = wizardKeys;
        }

        /// <summary>
        /// Requires _wizardType and _wizardInstance to be set. PrepareWizardInfo, FirstPage,
        /// LastPage and WizardPages are mandatory: if one is missing, GetMethod or GetProperty
        /// returns null and the next call throws. NextWizardPageName is only looked up here and is
        /// invoked later by ResolveState.
        /// </summary>
        private void Init()
        {
            var templateId = DictionaryHelper.GetValue(_wizardKeys, WizardConstants.TemplateIdKey);

            // Call to PrepareWizardInfo
            var methodPrepareInfo = _wizardType.GetMethod("PrepareWizardInfo");
            // Runs before the properties are read so the wizard can set up its pages for this
            // template id.
            methodPrepareInfo.Invoke(_wizardInstance, new object[] { templateId });

            // Get wizard info
            _nextWizardScreenMethod = _wizardType.GetMethod("NextWizardPageName");

            var propInfo = _wizardType.GetProperty("FirstPage", typeof(string));
            _firstPageName = (string)propInfo.GetValue(_wizardInstance, null);
            propInfo = _wizardType.GetProperty("LastPage", typeof(string));
            _lastPageName = (string)propInfo.GetValue(_wizardInstance, null);
            propInfo = _wizardType.GetProperty("WizardPages", typeof(IDictionary<string, Type>));
            _pagesMapping = (IDictionary<string, Type>)propInfo.GetValue(_wizardInstance, null);
        }

        /// <summary>
        /// Scans the directory tree for assembly files and stops at the first one that holds a
        /// matching wizard. Assemblies that fail to load are skipped silently.
        /// </summary>
        private bool TryLoadWizard(string templateId, string path, string wizardAssembly)
        {
            if (string.IsNullOrEmpty(path)) return false;
            if (!Directory.Exists(path)) return false;

            // Without a WizardAssembly key, every .dll under the path and its subdirectories is
            // tried.
            if (string.IsNullOrEmpty(wizardAssembly)) wizardAssembly = "*.dll";

            var wizardAssemblyFiles = Directory.GetFiles(path, wizardAssembly, SearchOption.AllDirectories);
            foreach (var wizardAssemblyFile in wizardAssemblyFiles)
            {
                try
                {
                    var wizardAssemblyInstance = Assembly.LoadFrom(wizardAssemblyFile);
                    if (TryLoadWizard(templateId, wizardAssemblyInstance)) return true;
                }
                catch
                {
                    // Nothing
                }
            }
            return false;
        }

        /// <summary>
        /// Only exported types whose names end in "TemplateWizard" and that have a public static
        /// IsTemplateKnown are asked about the id, and the first one that answers true wins. Any
        /// exception, including one thrown by IsTemplateKnown, ends the scan of this assembly with
        /// false.
        /// </summary>
        private bool TryLoadWizard(string templateId, Assembly wizardAssemblyInstance)
        {
            try
            {
                var wizardTypes = wizardAssemblyInstance.GetExportedTypes();
                foreach (var wizardType in wizardTypes)
                {
                    // Filter potential wizard types by name
                    if (!wizardType.Name.EndsWith("TemplateWizard")) continue;
                    
                    // "static bool IsTemplateKnown(string templateId)"
                    var methodIsKnown = wizardType.GetMethod("IsTemplateKnown",
                        BindingFlags.Public | BindingFlags.Static);
                    if (methodIsKnown == null) continue;

                    // The cast assumes IsTemplateKnown returns bool. Any other return type throws
                    // and ends the scan through the catch.
                    var known = (bool)methodIsKnown.Invoke(null, new object[] { templateId });
                    if (!known) continue;

                    // Matched wizard template type
                    SetWizardInstance(wizardType);
                    return true;
                }
            }
            catch
            {
                // Nothing
            }
            return false;
        }

        private void SetWizardInstance(Type wizardType)
        {
            _wizardType = wizardType;
            // Needs a public parameterless constructor. Creating the instance is what lets Init
            // and later calls run against it.
            _wizardInstance = Activator.CreateInstance(wizardType);
        }

        /// <summary>
        /// Lists files before subdirectories, so files in a folder are emitted ahead of the nested
        /// folder entries. A directory that cannot be enumerated is skipped without an error.
        /// </summary>
        private void ProcessOutputFilesDirectory(string directoryName, string prefix)
        {
            string[] files;
            string[] directories;
            try
            {
                files = Directory.GetFiles(directoryName);
                directories = Directory.GetDirectories(directoryName);
            }
            catch
            {
                return;
            }

            foreach (var content in files)
            {
                ProcessOutputFile(content, prefix);
            }

            foreach (var content in directories)
            {
                ProcessOutputDirectory(content, prefix);
            }
        }

        /// <summary>
        /// outPath is the relative folder of the generated item, empty at the template root. Any
        /// exception while reading or transforming the file drops that file alone.
        /// </summary>
        private void ProcessOutputFile(string filePath, string outPath)
        {
            var fileName = Path.GetFileName(filePath);
            if (!ShouldProcessOutputName(fileName)) return;

            // Files starting with $$BIN are copied without processing.
            bool binaryFile = fileName.StartsWith(WizardConstants.BinaryPrefixKey, StringComparison.InvariantCultureIgnoreCase);

            var resultFileName = EliminateWizardSubstitutionsForName(fileName);
            // A name whose components all resolve to nothing produces no output file.
            if (string.IsNullOrEmpty(resultFileName)) return;

            Byte[] resultBytes;

            try
            {
                if (binaryFile) resultBytes = File.ReadAllBytes(filePath);
                else
                {
                    var fileContent = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
                    // The builder is created with room for twice the original text, since
                    // substitutions can make it grow.
                    var content = new System.Text.StringBuilder(fileContent, fileContent.Length * 2);

                    // Perform conditional parsing before replacing tokens.
                    string source = content.ToString();
                    // Each pass re-searches from the start of the rewritten text, so blocks are
                    // resolved first to last. The loop stops at the first block it cannot resolve,
                    // such as a missing ENDIF, a nested IF or an empty condition, and that block
                    // and any after it stay in the output as written.
                    int idxStart = source.IndexOf("{##IF ", StringComparison.Ordinal);   // fast skip check
                    while (idxStart > -1)
                    {
                        const int prefixOpenBraceDiesis = 6;    // Length of "{##IF " is 6 characters.
                        const string defaultToken = "{##ELSE##}";
                        const string endIfToken = "{##ENDIF##}";

                        // All three searches begin after the current "{##IF " so that they find
                        // tokens belonging to this block or later.
                        int idxStartNext = source.IndexOf("{##IF ", idxStart + prefixOpenBraceDiesis, StringComparison.Ordinal);
                        int idxElse = source.IndexOf(defaultToken, idxStart + prefixOpenBraceDiesis, StringComparison.Ordinal);
                        int idxEndIf = source.IndexOf(endIfToken, idxStart + prefixOpenBraceDiesis, StringComparison.Ordinal);

                        // Break out if {##ENDIF##} not found.
                        if (idxEndIf < 0) break;
                        // Break out if next {##IF arrives before current {##ENDIF##}
                        if (idxEndIf > idxStartNext && idxStartNext > -1) break;

                        // Skip spaces
                        int argStart = idxStart + prefixOpenBraceDiesis;
                        int maxLen = content.Length;
                        while (argStart < maxLen && content[argStart] == ' ') argStart++;

                        // The condition list runs up to the first "##}". For "{##IF $VS &&
                        // !$Lite##}" the arguments are "$VS && !$Lite".
                        int argEnd = source.IndexOf("##}", argStart, StringComparison.Ordinal);
                        // Break out if begin of conditions cannot be detected (syntax error).
                        if (argEnd < 0 || argEnd == argStart) break;

                        string arguments = content.ToString(argStart, argEnd - argStart);

                        bool matchArguments = true;
                        var conditions = arguments.Split(new[] { "&&" }, StringSplitOptions.RemoveEmptyEntries);

                        for (int ctr = 0; ctr < conditions.Length; ctr++)
                        {
                            string condition = conditions[ctr].Trim();

                            bool not = false;
                            // A lone "!" is too short to negate and is looked up as a define name
                            // as it stands.
                            if (condition.Length > 1 && condition.StartsWith("!"))
                            {
                                not = true;
                                condition = condition.Substring(1);
                            }

                            // XOR operation means that if condition does not have "!" sign but is not defined,
                            // or it has "!" sign but condition is actually defined then we have mismatch.
                            if (!(not ^ _defines.Contains(condition)))
                            {
                                // Mismatch
                                matchArguments = false;
                                break;
                            }
                        }


                        // The ELSE counts only if it comes before the next IF, or if there is no
                        // next IF. Otherwise it belongs to a later block.
                        bool bExecuteElseBlock = idxElse > 0 && (idxElse < idxStartNext || idxStartNext == -1);
                        string substitution;

                        // The offsets 3, 10 and 11 are the lengths of "##}", "{##ELSE##}" and
                        // "{##ENDIF##}". For "{##IF $A##}x{##ELSE##}y{##ENDIF##}" with "$A"
                        // defined, the result is "x". Without "$A" it is "y". With no ELSE and
                        // "$A" undefined, the whole block is removed.
                        if (matchArguments) substitution = content.ToString(argEnd + 3, ((bExecuteElseBlock) ? idxElse : idxEndIf) - argEnd - 3);
                        else if (bExecuteElseBlock) substitution = content.ToString(idxElse + 10, idxEndIf - idxElse - 10);
                        else substitution = string.Empty;

                        // Find length of the part to replace.
                        int oldChunkLength = idxEndIf + 11 - idxStart;

                        // Take the trailing newline (CRLF or LF) into account.
                        oldChunkLength += Addins.TemplatePreprocessor.LineBreakLength(source, idxEndIf + 11);

                        if (!string.IsNullOrEmpty(substitution))
                            // Trim newline from substitution if we removed part of the previous line.
                            substitution = substitution.Substring(Addins.TemplatePreprocessor.LineBreakLength(substitution, 0));

                        // Replaces the exact text of the block wherever it appears within the
                        // first maxLen characters. maxLen was measured before this replacement.
                        content = content.Replace(
                                    // Source string is content as string.
                                    content.ToString(idxStart, oldChunkLength),
                                    // The text to replace with.
                                    substitution,
                                    // Search from the beginning.
                                    0,
                                    // Search up to the end.
                                    maxLen);

                        // Detect if there is next token and loop.
                        source = content.ToString();
                        idxStart = source.IndexOf("{##IF ", StringComparison.Ordinal);
                    }

                    // Token replacement runs after conditional blocks are resolved, so tokens
                    // inside discarded branches never matter. Pairs are applied in the
                    // dictionary's enumeration order.
                    if (_substitutions != null)
                    {
                        foreach (var pair in _substitutions)
                        {
                            content = content.Replace(pair.Key, pair.Value);
                        }
                    }

                    resultBytes = System.Text.Encoding.UTF8.GetBytes(content.ToString());
                }

                _FilesOutput.Add(new FileItem(outPath, resultFileName, resultBytes));
            }
            catch
            {
                // Skip files that cannot be processed.
            }
        }

        /// <summary>
        /// Skips reparse points such as symbolic links and junctions, so the walk cannot loop
        /// through a link back to an ancestor. The folder entry is added before its contents.
        /// </summary>
        private void ProcessOutputDirectory(string directoryName, string prefix)
        {
            var fileAttributes = File.GetAttributes(directoryName);
            if ((fileAttributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) return;

            var info = new DirectoryInfo(directoryName);
            if (!ShouldProcessOutputName(info.Name)) return;

            var resultFileName = EliminateWizardSubstitutionsForName(info.Name);
            this._FilesOutput.Add(new FolderItem(prefix, resultFileName));
            
            // Builds the relative path level by level. At the root the prefix stays empty, so a
            // child "Sub" under "Src" gets the prefix "Src" followed by the separator and "Sub".
            if (!string.IsNullOrEmpty(prefix)) prefix += new string(Path.DirectorySeparatorChar, 1);
            ProcessOutputFilesDirectory(directoryName, prefix + resultFileName);
        }

        /// <summary>
        /// Only names starting with '!' or '$' can be excluded. Every dot-separated component that
        /// is a `$`-condition must agree with _defines. For example, "!$Lite.Readme.txt" is dropped
        /// when "$Lite" is defined, and "$VS.App.config" is kept only when "$VS" is defined.
        /// </summary>
        private bool ShouldProcessOutputName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;

            if (name[0] != '!' && name[0] != '$') return true;
            var components = name.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var component in components)
            {
                // Without this skip, "$$BIN" would be treated as a condition and would exclude the
                // file unless it happened to be defined.
                if (string.Equals(component, WizardConstants.BinaryPrefixKey, StringComparison.InvariantCultureIgnoreCase)) continue;
                var negativeCondition = false;
                var condition = component;
                if (condition.Length > 2 && condition[0] == '!')
                {
                    negativeCondition = true;
                    condition = condition.Substring(1);
                }
                if (condition[0] != '$') continue;
                // A component with a second '$' from index 2 onward, such as
                // "$SolutionName$_Plugin", is a substitution token, not a condition.
                if (condition.Length > 2 && condition.IndexOf('$', 2) > 0) continue;
                if (!(negativeCondition ^ _defines.Contains(condition))) return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds a name from its dot-separated components. Plain components are kept, and `$`
        /// components are replaced by the wizard key of the same name or are dropped. For example,
        /// "$$BIN.logo.png" becomes "logo.png" unless "$$BIN" is a wizard key.
        /// </summary>
        private string EliminateWizardSubstitutionsForName(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;

            if (name[0] != '!' && name[0] != '$') return name;
            var components = name.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);

            var sb = new System.Text.StringBuilder(32);
            bool dot = false;
            foreach (var component in components)
            {
                var condition = component;
                if (condition.Length > 2 && condition.StartsWith("!$")) condition = condition.Substring(1);
                if (condition[0] == '$')
                {
                    condition = DictionaryHelper.GetValue(_wizardKeys, condition);
                    // When the key lookup yields nothing, the part up to the second '$' is looked
                    // up in the substitutions and the rest is appended. With "$SolutionName$"
                    // mapped to "Demo", "$SolutionName$_Plugin" becomes "Demo_Plugin".
                    if (string.IsNullOrEmpty(condition) && component.Length > 2)
                    {
                        var dollarPos = component.IndexOf('$', 2);
                        if (dollarPos < 0) continue;
                        // Here we handle cases like "$SolutionName$_Plugin"
                        condition = DictionaryHelper.GetValue(_substitutions, component.Substring(0, dollarPos + 1));
                        if (dollarPos < component.Length - 1) condition += component.Substring(dollarPos + 1);
                    }
                    if (string.IsNullOrEmpty(condition)) continue;
                }
                if (dot) sb.Append('.'); else dot = true;
                sb.Append(condition);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Falls back to the embedded icon when the wizard gives none. The returned MemoryStream is
        /// rewound to its start after Save.
        /// </summary>
        private Stream GetWizardIcon()
        {
            Stream icon = null;
            var propInfo = _wizardType.GetProperty("WizardIcon", typeof(Stream));
            if (propInfo != null) icon = propInfo.GetValue(_wizardInstance, null) as Stream;
            if (icon == null)
            {
                var embedIcon = WizardResources.WizardIcon();
                icon = new MemoryStream();
                embedIcon.Save(icon);
                icon.Position = 0;
            }
            return icon;
        }

        private string GetWizardTitle()
        {
            string value = null;
            var propInfo = _wizardType.GetProperty("WizardTitle", typeof(string));
            if (propInfo != null) value = propInfo.GetValue(_wizardInstance, null) as string;
            if (string.IsNullOrEmpty(value)) value = WizardResources.WizardTitle();
            return value;
        }

        /// <summary>
        /// Uses the wizard's WizardSidebar stream if it provides one. Otherwise it saves the
        /// embedded sidebar as a BMP into a new MemoryStream and rewinds the stream so readers
        /// start at byte zero.
        /// </summary>
        private Stream GetWizardSidebar()
        {
            Stream pic = null;
            var propInfo = _wizardType.GetProperty("WizardSidebar", typeof(Stream));
            if (propInfo != null) pic = propInfo.GetValue(_wizardInstance, null) as Stream;
            if (pic == null)
            {
                var embedPic = WizardResources.WizardSidebar();
                pic = new MemoryStream();
                embedPic.Save(pic, System.Drawing.Imaging.ImageFormat.Bmp);
                pic.Position = 0;
            }
            return pic;
        }

        /// <summary>
        /// Unlike the icon, title and sidebar, the logo has no embedded fallback and may be null.
        /// </summary>
        private Stream GetWizardLogo()
        {
            var propInfo = _wizardType.GetProperty("WizardLogo", typeof(Stream));
            if (propInfo != null) return propInfo.GetValue(_wizardInstance, null) as Stream;
            return null;
        }

        private string NextWizardScreen(string currentScreen)
        {
            // The wizard receives the current page name, which is null before the first page,
            // along with the shared key dictionary, so it can branch on values collected so far.
            return (string)_nextWizardScreenMethod.Invoke(_wizardInstance, new object[] { currentScreen, _wizardKeys });
        }

        #region FORM Methods

        #region IProjectTemplate Members

        /// <summary>
        /// Returns false for a null path list or when no wizard recognises the template id. It
        /// searches already-loaded assemblies first and falls back to assembly files under each
        /// path. On success it caches the type, runs Init and starts navigation fresh.
        /// </summary>
        public bool ValidateNames(IEnumerable<string> wizardPaths)
        {
            if (wizardPaths == null) return false;

            var templateId = DictionaryHelper.GetValue(_wizardKeys, WizardConstants.TemplateIdKey);
            if (WizardCache.ContainsKey(templateId)) SetWizardInstance(WizardCache[templateId]);
            else
            {
                bool wizardFound = false;
                foreach (var wizardAssemblyInstance in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!TryLoadWizard(templateId, wizardAssemblyInstance)) continue;
                    wizardFound = true;
                    break;
                }

                if (!wizardFound)
                {
                    var projectWizAssembly = DictionaryHelper.GetValue(_wizardKeys, WizardConstants.WizardAssemblyKey);
                    foreach (var wizardPath in wizardPaths)
                    {
                        if (!TryLoadWizard(templateId, wizardPath, projectWizAssembly)) continue;
                        wizardFound = true;
                        break;
                    }
                }
                if (!wizardFound) return false;

                // Reached only on a cache miss, so Add cannot collide with an entry this host saw
                // missing at the start of the method.
                WizardCache.Add(templateId, _wizardType);
            }

            // Init wizard.
            Init();
            _currentPageName = null;
            _navigationTrace = new Stack<string>();
            return true;
        }

        /// <summary>
        /// Clears the wizard instance and type, so any later call that relies on them needs
        /// ValidateNames to run again.
        /// </summary>
        public bool IsReady()
        {
            _wizardInstance = null;
            _wizardType = null;
            return true;
        }

        /// <summary>
        /// Forward asks the wizard for the next page and pushes it onto the trace. Back pops the
        /// current page and shows the previous one. With a trace of A, B, C, going back gives B.
        /// With a single entry, back shows the first page and nothing is popped. The page name must
        /// be a key in WizardPages, and its type needs a parameterless constructor.
        /// </summary>
        public object ResolveState(bool forward)
        {
            string pageName;
            if (forward)
            {
                pageName = NextWizardScreen(_currentPageName);
                _navigationTrace.Push(pageName);
            }
            else
            {
                if (_navigationTrace.Count > 1)
                {
                    _navigationTrace.Pop();
                    pageName = _navigationTrace.Peek();
                }
                else pageName = _firstPageName;
            }
            // These flags are what IsEnabled and IsVisible report, so callers can tell whether the
            // page shown is the first or the last one.
            _isFirstPage = string.Equals(pageName, _firstPageName, StringComparison.Ordinal);
            _isLastPage = string.Equals(pageName, _lastPageName, StringComparison.Ordinal);
            _currentPageName = pageName;

            var uiInstance = Activator.CreateInstance(_pagesMapping[pageName]);
            var methodInit = _wizardType.GetMethod("InitializeWizardPage",
                new[] { typeof(object), typeof(IDictionary<string, string>) });
            // InitializeWizardPage is optional. When present, it fills the new page from the
            // wizard keys.
            methodInit?.Invoke(_wizardInstance, new[] { uiInstance, _wizardKeys });
            
            return uiInstance;
        }

        /// <summary>
        /// Returns an empty list when the wizard has no GetSubprojectCodes or returns something
        /// other than an IList&lt;string&gt;.
        /// </summary>
        public IList<string> GetNames()
        {
            IList<string> retVal = new List<string>();
            var methodGetCodes = _wizardType.GetMethod("GetSubprojectCodes");
            if (methodGetCodes == null) return retVal;

            var result = methodGetCodes.Invoke(_wizardInstance, new object[] { });
            if (result is IList<string>) return (IList<string>)result;
            return retVal;
        }

        public void Reset()
        {
            _wizardType.GetMethod("ProcessProjectSettings", new[] { typeof(IDictionary<string, string>) })?.
                Invoke(_wizardInstance, new object[] { _wizardKeys });
        }

        /// <summary>
        /// Prefers the ProcessProjectFiles overload that also takes the wizard keys and falls back
        /// to the two-argument one. Missing methods and non-bool results give false.
        /// </summary>
        public bool Execute(string projectName, object[] projectFiles)
        {
            object result = null;
            var methodProcessFiles = _wizardType.GetMethod("ProcessProjectFiles",
                new[] { typeof(string), typeof(object[]), typeof(IDictionary<string, string>) });
            if (methodProcessFiles != null)
                result = methodProcessFiles.Invoke(_wizardInstance, new object[] { projectName, projectFiles, _wizardKeys });
            else
            {
                methodProcessFiles = _wizardType.GetMethod("ProcessProjectFiles", new[] { typeof(string), typeof(object[]) });
                result = methodProcessFiles?.Invoke(_wizardInstance, new object[] { projectName, projectFiles });
            }
            if (result != null && result is bool) return ((bool)result);
            return false;
        }

        /// <summary>
        /// Returns true without output when the wizard names no template folder, and false only
        /// when the named folder does not exist. Otherwise it appends the generated items to output
        /// and returns true even if individual files were skipped.
        /// </summary>
        public bool TryApply(string projectName, IList<IProductInfo> output, IDictionary<string, string> substitutions)
        {
            var methodGetTemplateFolder = _wizardType.GetMethod("GetProjectTemplateFolder", new[] { typeof(string) });
            if (methodGetTemplateFolder == null) return true;

            var folder = methodGetTemplateFolder.Invoke(_wizardInstance, new object[] { projectName }) as string;
            if (string.IsNullOrEmpty(folder)) return true;
            if (!Directory.Exists(folder)) return false;

            _defines = new List<string>(16);

            // Add IDE code and version if present
            var ideCode = DictionaryHelper.GetValue(_wizardKeys, WizardConstants.IdeCodeKey);
            var ideVersion = DictionaryHelper.GetValue(_wizardKeys, WizardConstants.IdeVersionKey);
            // Defines carry a '$' prefix so they match `$` conditions in names and `{##IF}`
            // blocks. An IDE code "VS" becomes the define "$VS".
            if (!string.IsNullOrEmpty(ideCode)) _defines.Add("$" + ideCode);
            if (!string.IsNullOrEmpty(ideVersion)) _defines.Add("$" + ideVersion);

            // The wizard receives the same list instance and may add or remove defines before the
            // walk begins.
            _wizardType.GetMethod("PrepareProjectDefines", new[] {typeof(IList<string>)})?.Invoke(_wizardInstance, new object[] { _defines });
            try
            {
                _FilesOutput = output;
                _substitutions = substitutions;
                ProcessOutputFilesDirectory(folder, string.Empty);
            }
            finally
            {
                // Clears the references even if the walk throws, so the host does not keep the
                // caller's list or substitutions.
                _FilesOutput = null;
                _substitutions = null;
            }
            return true;
        }

        /// <summary>
        /// Returns the wizard's GetErrorLog list, or a new empty list when the method is missing or
        /// returns another type.
        /// </summary>
        public IList<string> ListItems()
        {
            var methodGetErrorLog = _wizardType.GetMethod("GetErrorLog");
            object result = methodGetErrorLog?.Invoke(_wizardInstance, new object[] { });
            if (result != null && result is IList<string>) return result as IList<string>;
            return new List<string>();
        }

        /// <summary>
        /// The icon, title and sidebar are produced again on each get, and fallback streams are new
        /// MemoryStream instances each time.
        /// </summary>
        public Stream PackageStream => this.GetWizardIcon();

        public string Label => this.GetWizardTitle();

        public Stream ContentStream => this.GetWizardSidebar();

        public Stream PreviewStream => this.GetWizardLogo();

        public bool IsEnabled
        {
            get => _isFirstPage;
            private set => _isFirstPage = value;
        }

        public bool IsVisible
        {
            get => _isLastPage;
            private set => _isLastPage = value;
        }

        public IDictionary<string, string> Properties
        {
            get => _wizardKeys;
            private set => _wizardKeys = value;
        }
        #endregion

        #endregion
    }

    #endregion
}
