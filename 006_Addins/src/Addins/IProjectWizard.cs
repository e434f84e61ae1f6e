/*
 * Contract for a project wizard: it is loaded with a list of project items, checks its license,
 * supplies title, images and pages, and produces project items and files for a target folder from
 * a dictionary of template settings, reporting problems through an error log.
 */
namespace Addins
{
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.XPath;
    using BranoMex.Everwood;

    public interface IProjectWizard
    {
        bool LoadWizard(IList<string> ProjectItems);
        bool CheckLicense();
        bool UnloadWizard();
        string WizardTitle { get; }
        Stream WizardIcon { get; }
        Stream WizardSidebar { get; }
        Stream WizardLogo { get; }
        bool IsFirstWizardPage { get; }
        bool IsLastWizardPage { get; }
        object GetWizardPage(bool IsFirst);
        IList<string> GetSubprojectsCodes();
        void FinalizeProjectSettings();
        List<IProjectItem> EnumerateProjectItems(string target, IDictionary<string, string> templateSettings);
        List<IProjectItem> GenerateProjectItems(string target, IDictionary<string, string> templateSettings);
        void GenerateProjectFiles(string target, object[] prm);
        IList<string> GetErrorLog();
        IDictionary<string, string> TemplateSettings { get; }
    }
}
