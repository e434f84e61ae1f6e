using System.Reflection;
using System.Xml;
using BranoMex.DataAbstract.Schema;


namespace BranoMex.DataAbstract.Server
{
    /// <summary>
    /// Helper class to access DataAbstract configuration
    /// </summary>
    public static class ConfigurationAccess
    {
        /// <summary>
        /// Retrieve configuration
        /// </summary>
        /// <param name="name"></param>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static XmlDocument RetrieveConfiguration(string name, System.Reflection.Assembly assembly)
        {
            // The ".daConfig" extension selects the configuration resource inside the given
            // assembly.
            return ResourceAccess.RetrieveXmlResource(name, assembly, ".daConfig");
        }

        /// <summary>
        /// Retrieve default configuration
        /// </summary>
        /// <returns></returns>
        public static XmlDocument RetrieveConfiguration()
        {
            // A null assembly makes the lookup use the DataAbstract resources.
            return ResourceAccess.RetrieveDataAbstractXmlResource(null, ".daConfig");
        }
    }
}
