//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx, as the resource generator writes it.
//------------------------------------------------------------------------------
namespace DataLib.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("DataLib.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string PromptEnterAValidValue
        {
            get { return ResourceManager.GetString("PromptEnterAValidValue"); }
        }
    }
}
