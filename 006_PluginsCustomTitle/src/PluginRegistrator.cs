using System;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System.Diagnostics;
using System.IO;
using Oblatix.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.Win.Tracker;
using Path = System.IO.Path;
namespace Plugins.CustomTitle
{
    [Oblatix.CyveTor.Shared.Plugins.Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver retreiver;

        public PluginRegistrator( Oblatix.CyveTor.Shared.AppSettings.IGlobalAppSettingsSnapshot appSettingsSnapshot, IServiceRegistry serviceRegistry, Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager.PluginContext pluginContext )
        {
            // Common rules come from the plugin directory and local rules from the plugin data
            // directory.
            retreiver = new CustomTitleRetreiver( pluginContext.PluginDirectory, pluginContext.DataDirectory );
            // Writes the default rules only when the local file doesn't exist yet, so user edits
            // are kept.
            iniEditExtraFile( retreiver.GetLocalRulesFilePath() );
            // Carries over a rules file from the app data directory. This runs after the default
            // rules were written, which is why the copy below can replace a local file that still
            // matches the defaults.
            iniEditExtraFile( Path.Combine( appSettingsSnapshot.DataDirectory, "CustomTitleRules.txt" ), retreiver.GetLocalRulesFilePath() );
            serviceRegistry.RegisterInstance<IDocumentRetreiver>( retreiver );
        }

        /// <summary>
        /// Rules that are the same as the defaults carry no edits, so they are deleted instead of
        /// copied.
        /// </summary>
        private void iniEditExtraFile( string sourceRulesFilePath, string locaRulesFilePath )
        {
            try
            {
                if ( !File.Exists( sourceRulesFilePath ) )
                    return;

                if ( string.Equals( File.ReadAllText( sourceRulesFilePath ), Resource.StringResource ) )
                {
                    File.Delete( sourceRulesFilePath );
                    return;
                }

                // When no local file exists yet, the older file is copied as it is.
                if ( !File.Exists( locaRulesFilePath ) )
                {
                    forceCreateParentDir( locaRulesFilePath );
                    File.Copy( sourceRulesFilePath, locaRulesFilePath );
                    return;
                }

                // A local file that was never edited (it still equals the defaults) is replaced by
                // the older file. An edited local file is left alone, and so is the older file.
                if ( string.Equals( File.ReadAllText( locaRulesFilePath ), Resource.StringResource ) )
                {
                    File.Delete( locaRulesFilePath );
                    File.Copy( sourceRulesFilePath, locaRulesFilePath );
                }
            }
            catch ( Exception exc )
            {
                App.LogException( exc );
            }
        }

        private void iniEditExtraFile( string locaRulesFilePath )
        {
            try
            {
                if ( File.Exists( locaRulesFilePath ) )
                    return;

                forceCreateParentDir( locaRulesFilePath );
                File.WriteAllText( locaRulesFilePath, Resource.StringResource );
                Trace.TraceInformation( "Created custom title rules file {0}", locaRulesFilePath );
            }
            catch ( Exception exc )
            {
                App.LogException( exc );
            }
        }

        private static void forceCreateParentDir( string path )
        {
            // GetDirectoryName gives null for a root path, and then there is nothing to create.
            var parentDir = Path.GetDirectoryName( path );
            if ( parentDir == null )
                return;

            if ( Directory.Exists( parentDir ) == false )
                Directory.CreateDirectory( parentDir );
        }

        public void Dispose()
        {
            retreiver.Dispose();
        }
    }
}
