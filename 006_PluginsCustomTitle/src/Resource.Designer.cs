using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Plugins.CustomTitle
{
    [GeneratedCode( "System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0" ), DebuggerNonUserCode]
    internal class Resource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        internal static ResourceManager Manager
        {
            get
            {
                if ( resourceMan == null )
                    resourceMan = new ResourceManager( "Plugins.CustomTitle.Resource", typeof( Resource ).Assembly );

                return resourceMan;
            }
        }

        [EditorBrowsable( EditorBrowsableState.Advanced )]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CustomTitleRules
        {
            get
            {
                return Manager.GetString( "CustomTitleRules", resourceCulture );
            }
        }

    }
}
