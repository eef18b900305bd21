//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx: the language tables.
//------------------------------------------------------------------------------

namespace LauncherBase.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("LauncherBase.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The language table: a header "id,key,key..." and a row of texts per text id.
        /// </summary>
        internal static string language
        {
            get { return ResourceManager.GetString("language"); }
        }

        /// <summary>
        /// The selectable languages: a header, then "id,key,label" rows with ids in row order.
        /// </summary>
        internal static string localelist
        {
            get { return ResourceManager.GetString("localelist"); }
        }
    }
}
