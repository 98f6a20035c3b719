/*
 * Plugin entry point that builds the custom-title retriever, with the plugin directory for common
 * rules and the data directory for local rules. It prepares the local rules file and registers the
 * retriever as a document retriever. The default local file is written before an older rules file
 * from the application data directory is carried over. As a result, the carry-over normally finds
 * a local file and replaces it only while it still holds the default text. Disposing the
 * registrator disposes the retriever.
 */
using System;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System.Diagnostics;
using System.IO;
using Oblatix.CyveTor.Shared.Plugins;
using CyveTor.Client.Tracker.Win.Tracker;
using Path = System.IO.Path;
namespace Plugins.CustomTitle
{
    [Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver retreiver;

        public PluginRegistrator( Oblatix.CyveTor.Shared.AppSettings.IGlobalAppSettingsSnapshot appSettingsSnapshot, IServiceRegistry serviceRegistry, Oblatix.CyveTor.Shared.Plugins.ServiceProviders.Manager.PluginContext pluginContext )
        {
            retreiver = new CustomTitleRetreiver( pluginContext.PluginDirectory, pluginContext.DataDirectory );
            CreateDefaultRulesFile( retreiver.GetLocalRulesFilePath() );
            CarryOverRulesFile( Path.Combine( appSettingsSnapshot.DataDirectory, "CustomTitleRules.txt" ), retreiver.GetLocalRulesFilePath() );
            serviceRegistry.RegisterInstance<IDocumentRetreiver>( retreiver );
        }

        /// <summary>
        /// An old file identical to the built-in defaults is deleted outright. A customised one is
        /// copied in when the local file is missing or still matches the defaults; otherwise it is
        /// left alone so local edits win. Errors are logged rather than thrown.
        /// </summary>
        private void CarryOverRulesFile( string sourceRulesFilePath, string localRulesFilePath )
        {
            try
            {
                if ( !File.Exists( sourceRulesFilePath ) )
                    return;

                if ( string.Equals( File.ReadAllText( sourceRulesFilePath ), Resource.CustomTitleRules ) )
                {
                    File.Delete( sourceRulesFilePath );
                    return;
                }

                if ( !File.Exists( localRulesFilePath ) )
                {
                    forceCreateParentDir( localRulesFilePath );
                    File.Copy( sourceRulesFilePath, localRulesFilePath );
                    return;
                }

                if ( string.Equals( File.ReadAllText( localRulesFilePath ), Resource.CustomTitleRules ) )
                {
                    File.Delete( localRulesFilePath );
                    // File.Copy does not overwrite an existing file by default, so the old local
                    // file is deleted first.
                    File.Copy( sourceRulesFilePath, localRulesFilePath );
                }
            }
            catch ( Exception exc )
            {
                App.LogException( exc );
            }
        }

        private void CreateDefaultRulesFile( string localRulesFilePath )
        {
            try
            {
                // An existing file is never overwritten, whether it is customised or not.
                if ( File.Exists( localRulesFilePath ) )
                    return;

                forceCreateParentDir( localRulesFilePath );
                File.WriteAllText( localRulesFilePath, Resource.CustomTitleRules );
                Trace.TraceInformation( "Created custom title rules file {0}", localRulesFilePath );
            }
            catch ( Exception exc )
            {
                App.LogException( exc );
            }
        }

        private static void forceCreateParentDir( string path )
        {
            // GetDirectoryName returns null for a root path, and in that case there is nothing to
            // create.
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
