/*
 * Runs the migrate command as the process's single job and turns its outcome into an exit code.
 * When the parsed command matches the migrate command name, WPF startup is disabled through the
 * registry and the startup service controller is started: success maps to 0 and any other result
 * to 1. Any other command shows help and returns 1 without starting anything. Once start is
 * reached, stop is attempted even if start throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveTor.Client.Win.Migrator.CommandLineParsing;
using CyveTor.Client.Win.Migrator.Commands.Common;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using Oblatix.CyveTor.Shared.StartupServices;

namespace CyveTor.Client.Win.Migrator
{
    public class ApplicationController
    {
        private readonly CommandLineParserResult commandLineParserResult;

        private readonly StartupServiceController startupServiceController;

        private readonly IStartupServiceRegistry startupServiceRegistry;

        public ApplicationController(
            StartupServiceController startupServiceController,
            CommandLineParserResult commandLineParserResult,
            IStartupServiceRegistry startupServiceRegistry)
        {
            this.startupServiceController = startupServiceController;
            this.commandLineParserResult = commandLineParserResult;
            this.startupServiceRegistry = startupServiceRegistry;
        }

        public async Task<int> RunAsync(CancellationToken cancellationToken)
        {
            // Only the migrate command goes on, and WPF startup is disabled before any startup
            // service starts.
            if (this.commandLineParserResult.Command == MigrateCommand.Name)
            {
                this.startupServiceRegistry.DisableWpfStartup();
            }
            else
            {
                CommandLineCommandInvoker.ShowHelp("Migrator is not specified", this.commandLineParserResult);
                return 1;
            }

            try
            {
                var result = await this.startupServiceController.StartAsync(cancellationToken).ConfigureAwait(false);
                // Every start result other than Success, including any result values added later,
                // becomes exit code 1.
                return result == StartupServiceStartResult.Success ? 0 : 1;
            }
            finally
            {
                // The nested try keeps a StopAsync exception from replacing the start result or an
                // exception thrown by StartAsync; the stop failure is only printed to the console.
                try
                {
                    await this.startupServiceController.StopAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
    }
}
