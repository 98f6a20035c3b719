/*
 * Autofac module that registers the migrator's services: an application controller, one shared
 * document database, a set of store types built on top of it, a data protector and a progress
 * reporter. Every registration except the data protector and the settings snapshot is a single
 * instance, so all consumers in one container share the same object.
 */
using Autofac;
using Oblatix.CyveTor.Shared.AppSettings;
using Shared.Storage.AppSettings;
using Shared.Storage.DocumentDb;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Sqlite.DocumentDb;
using Shared.Storage.Timesheets;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.RecentSearch;
using System.Runtime.CompilerServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.TagSource;
using Shared.Storage.Sqlite.Sequences;

namespace CyveTor.Client.Win.Migrator
{
	public class MigratorModule : Module
	{
		public MigratorModule()
		{
		}

		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<ApplicationController>().SingleInstance();
			// The snapshot interface resolves to the GlobalAppSettings instance the container holds.
			builder.Register<IGlobalAppSettingsSnapshot>((IComponentContext c) => c.Resolve<GlobalAppSettings>());
			// Opens the database from the provider using the resolved SqliteSequence. Registering
			// it both as DocumentDatabase and as itself with SingleInstance means both service
			// types resolve to the same opened database.
			builder.Register<SqlDocumentDatabase>((IComponentContext c) => c.Resolve<SqliteDocumentDatabaseProvider>().Open(c.Resolve<SqliteSequence>())).As<DocumentDatabase>().AsSelf().SingleInstance();
			builder.RegisterType<TargetCoreDatabase>().SingleInstance();
			builder.RegisterType<StatisticsDatabase>().SingleInstance();
			builder.RegisterType<TimesheetDatabase>().SingleInstance();
			builder.RegisterType<SettingsDatabase>().SingleInstance();
			builder.RegisterType<LastActiveTagDatabase>().SingleInstance();
			builder.RegisterType<RecentSearchesDatabase>().SingleInstance();
			builder.RegisterType<QuickBooksSettingsDatabase>().SingleInstance();
			builder.RegisterType<TagSourceInstanceDatabase>().SingleInstance();
			builder.RegisterType<TagCombinationListDatabase>().SingleInstance();
			// Without SingleInstance, Autofac creates a new DataProtector for each resolve.
			builder.RegisterType<DataProtector>().As<IDataProtection>();
			builder.RegisterType<ProgressReport>().SingleInstance();
		}
	}
}
