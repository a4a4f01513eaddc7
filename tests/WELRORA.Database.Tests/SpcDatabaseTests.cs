/*
 * Exercises the SPC database layer without a running server. Every context is built on
 * UnreachableDatabase, so the entity model and SQL generation are checked offline, and the one
 * connection attempt must fail fast as an EntityException around a SqlException. The last two
 * tests need no context and check values computed on the entity classes: a sample's end date and a
 * measurement's picture pattern.
 */
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using WELRORA.SPCDatabase;
using Xunit;

namespace WELRORA.Database.Tests
{
    public class SpcDatabaseTests
    {
        // Nothing listens on port 1 of this machine: the connection is refused at once.
        private const string UnreachableDatabase =
            "metadata=res://*/SPCDatabase.csdl|res://*/SPCDatabase.ssdl|res://*/SPCDatabase.msl;provider=System.Data.SqlClient;" +
            "provider connection string='data source=127.0.0.1,1;initial catalog=SPCDatabase;user id=spc;password=spc;connect timeout=3'";

        [Fact]
        public void TheModelLoadsAndARepositoryQueryIsTranslatedToSql()
        {
            using (var database = new SPCDatabaseEntities(UnreachableDatabase))
            {
                // The query SPCDatabaseOnEF.GetDboSampleById sends, and one on the query view.
                int id = 42;
                // The cast to ObjectQuery exposes ToTraceString, which turns the LINQ expression
                // into SQL text; here that happens with nothing listening at the address, so no
                // open connection is needed for it.
                var sample = (ObjectQuery<SAMP_Samples>)database.SAMP_Samples.Where(samp => samp.SAMP_SampNr == id && samp.MEAS_Measurements.Any(m => !m.MEAS_Disabled));
                string sql = sample.ToTraceString();
                Assert.Contains("FROM [dbo].[SAMP_Samples]", sql);
                Assert.Contains("[dbo].[MEAS_Measurements]", sql);
                // The Any over the measurements navigation becomes a join on the sample number, so
                // the relationship mapping is checked as well as the table names.
                Assert.Contains("[Extent1].[SAMP_SampNr] = [Extent2].[MEAS_SampleNr]", sql);

                var query = (ObjectQuery<string>)database.View_Query.Where(v => v.MRES_SampleNr == id).Select(v => v.FormField01);
                Assert.Contains("FROM [dbo].[View_Query]", query.ToTraceString());
            }
        }

        [Fact]
        public void AConnectionThatCannotBeOpenedIsReportedAsAFailedOpen()
        {
            using (var database = new SPCDatabaseEntities(UnreachableDatabase))
            {
                var watch = Stopwatch.StartNew();
                // The version out value is unused; only the exception matters. EntityException is
                // the wrapper EF raises when the store connection cannot be opened.
                var exception = Assert.Throws<EntityException>(() => GenericSPCDatabaseFunctions.GetDatabaseVersionNumber(database, out int? version));
                Assert.IsType<SqlException>(exception.InnerException);
                // The 30-second bound is ten times the connect timeout of 3 in the connection
                // string, so a quick refusal passes and a long hang fails.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
            }
        }

        [Fact]
        public void TheEndDateOfAClosedSampleIsItsDayWithoutTheTime()
        {
            // Day 1 at 06:00, i.e. 1980-01-02 06:00.
            var sample = new SAMP_Samples { SAMP_StartDate = 1, SAMP_StartTime = 21600000, SAMP_EndDate = 1, SAMP_EndTime = 21600000 };

            Assert.Equal(new DateTime(1980, 1, 2), sample.EndDate);
            // Start and end share day and time here, so both properties give the same date once
            // the time is dropped.
            Assert.Equal(sample.StartDate, sample.EndDate);
        }

        [Fact]
        public void ThePicturePatternFollowsANewSampleOrMeasurementNumber()
        {
            var measurement = new MEAS_Measurements { SampleNr = 1, MeasurementNr = 1 };
            Assert.Equal(WELRORA.CondorSigma.BaseMeasurement.MeasurementPicturesPattern(1, 1), measurement.MeasurementPicturePattern);

            measurement.SampleNr = 2;
            Assert.Equal(WELRORA.CondorSigma.BaseMeasurement.MeasurementPicturesPattern(2, 1), measurement.MeasurementPicturePattern);

            measurement.MeasurementNr = 3;
            Assert.Equal(WELRORA.CondorSigma.BaseMeasurement.MeasurementPicturesPattern(2, 3), measurement.MeasurementPicturePattern);
        }
    }
}
