/*
 * Builds one process-wide NHibernate setup over an SQLite file and hands out sessions from it. The
 * constructor runs Setup first, which configures the connection, compiles the mappings and builds
 * the session factory into static fields. It then recreates the schema or validates it and
 * populates data, depending on constant switches. OpenSession relies on Setup having already run.
 */
using System;
using FootballPredictions.DataHandling.PopulateDatabase;
using FootballPredictions.Mappings;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Dialect;
using NHibernate.Driver;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;

namespace FootballPredictions
{
    using System.Data;

    public class NHibernateConfig
    {
        /// <summary>
        /// Static, so every instance and every static method shares one configuration and one
        /// session factory, and a later Setup call replaces both.
        /// </summary>
        protected static Configuration NHConfiguration;
        protected static ISessionFactory SessionFactory;

        /// <summary>
        /// The order matters here because schema export and validation read NHConfiguration, which
        /// only Setup fills. Population runs only when the validator accepts the current schema.
        /// </summary>
        public NHibernateConfig()
        {
            Setup();
            if (Constants.ADD_NEW_TABLE)
                CreateDatabaseSchema();
            if (Constants.UPDATE_DATABASE)
                if (ValidateSchema())
                    new PopulateDatabase();
        }

        private static Configuration ConfigureNHibernate()
        {
            var configureNHibernate = new Configuration();
            configureNHibernate.DataBaseIntegration(
                db =>
                {
                    // SQLite dialect and driver, so the database is a local file named by the data
                    // source.
                    db.Dialect<SQLiteDialect>();
                    db.Driver<SQLite20Driver>();
                    // Quotes identifiers that clash with SQL keywords so the generated statements
                    // still parse.
                    db.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
                    db.IsolationLevel = IsolationLevel.ReadCommitted;
                    db.ConnectionString = "Data Source=" + Constants.DATABASE;
                    // Sets the command timeout to 10 seconds.
                    db.Timeout = 10;
                    // Formatted SQL is logged and echoed to the console, so every statement this
                    // setup issues appears in the output.
                    db.LogFormattedSql = true;
                    db.LogSqlInConsole = true;
                    db.AutoCommentSql = true;
                });
            return configureNHibernate;
        }

        /// <summary>
        /// An entity needs both an AddMapping call and an entry in the type list below.
        /// CompileMappingFor emits mappings only for the listed types.
        /// </summary>
        protected static HbmMapping GetMappings()
        {
            var mapper = new ModelMapper();
            mapper.AddMapping<PlayerMap>();
            mapper.AddMapping<TeamMap>();
            mapper.AddMapping<MatchMap>();
            mapper.AddMapping<StageMap>();
            mapper.AddMapping<TeamMatchMap>();
            mapper.AddMapping<PlayerMatchMap>();
            mapper.AddMapping<ProbableLineUpMap>();
            mapper.AddMapping<ResultMap>();
            mapper.AddMapping<TeamStrengthMap>();
            mapper.AddMapping<SimulationMap>();
            mapper.AddMapping<PredictionMap>();
            mapper.AddMapping<BookmakerMap>();
            mapper.AddMapping<OddsMap>();
            mapper.AddMapping<BettingStatsMap>();
            HbmMapping hbmMapping = mapper.CompileMappingFor(new[]
                                                             {
                                                                 typeof (Player),
                                                                 typeof (Team),
                                                                 typeof (Match),
                                                                 typeof (Stage),
                                                                 typeof (TeamMatch),
                                                                 typeof (PlayerMatch),
                                                                 typeof (ProbableLineUp),
                                                                 typeof (Result),
                                                                 typeof (TeamStrength),
                                                                 typeof (Simulation),
                                                                 typeof (Prediction),
                                                                 typeof (Bookmaker),
                                                                 typeof (Odds),
                                                                 typeof (BettingStats)
                                                             });
            return hbmMapping;
        }

        public static void Setup()
        {
            NHConfiguration = ConfigureNHibernate();
            HbmMapping hbmMapping = GetMappings();
            // The null argument means the mapping is not tied to a document file name.
            NHConfiguration.AddDeserializedMapping(hbmMapping, null);
            // Reads the database metadata and turns on quoting for all table and column names, on
            // top of the keyword-only auto-quoting.
            SchemaMetadataUpdater.QuoteTableAndColumns(NHConfiguration);
            // The factory is built last so it sees every mapping and the quoting settings. It is
            // expensive, so it is built once here and reused.
            SessionFactory = NHConfiguration.BuildSessionFactory();
        }

        protected static void CreateDatabaseSchema()
        {
            // Runs the drop and create script against the database without printing it, so
            // existing rows in the mapped tables are lost.
            new SchemaExport(NHConfiguration).Create(false, true);
        }

        /// <summary>
        /// Returns false instead of throwing when the database does not match the mappings, and
        /// writes the reason to the console.
        /// </summary>
        protected static bool ValidateSchema()
        {
            try
            {
                var schemaValidator = new SchemaValidator(NHConfiguration);
                schemaValidator.Validate();
                return true;
            }
            catch (HibernateException e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Each call opens a new session that the caller owns and must dispose. If Setup has not
        /// run, SessionFactory is still null and this call fails.
        /// </summary>
        public static ISession OpenSession()
        {
            ISession session = SessionFactory.OpenSession();
            return session;
        }
    }
}
