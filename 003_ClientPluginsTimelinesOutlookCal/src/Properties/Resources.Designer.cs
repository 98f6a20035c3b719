using System.Resources;

namespace ClientPlugins.Timelines.OutlookCalendar.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ClientPlugins.Timelines.OutlookCalendar.Properties.Resources", typeof(Resources).Assembly);

                return resourceMan;
            }
        }
    }
}
