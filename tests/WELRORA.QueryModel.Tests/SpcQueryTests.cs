/*
 * Tests cover how the SPC query model builds its SQL text from prefilter items and a result page
 * filter. They also check how query settings survive serialization and how a query service
 * resolved from the model's container behaves. The container chains a context, a unit of work, a
 * repository and a service. It points at an address where the connection is refused, so export and
 * import through files still work while database calls must fail quietly. SQL is only checked as
 * text here and is never run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.QueryModel.Bootstrap;
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Models;
using WELRORA.QueryModel.Repository;
using WELRORA.QueryModel.Service;
using WELRORA.QueryModel.UnitOfWork;
using WELRORA.QueryModel.Context;
using Xunit;

namespace WELRORA.QueryModel.Tests
{
    public class SpcQueryTests
    {
        // Nothing listens on port 1 of this machine: the connection is refused at once.
        private const string UnreachableDatabase = "data source=127.0.0.1,1;initial catalog=SPCDatabase;user id=spc;password=spc;connect timeout=3";

        /// <summary>The query service as SpcQueryModelService builds it from the model's container.</summary>
        private static ISpcQueryService<object> ResolveQueryService()
        {
            // Bootstrap registers the model's types; Build must come before any Resolve.
            GenericContainerBuilder container = new ContainerBootstrapper().Bootstrap();
            container.Build();
            // Each resolve passes the object built before it under a named argument. The result is
            // chained in order: context, then unit of work, then repository, then a service
            // sharing that unit of work.
            var context = container.Resolve<ISpcQueryContext>(new Dictionary<string, object> { { "connectionString", UnreachableDatabase } });
            var unitOfWork = container.Resolve<ISpcQueryUnitOfWork>(new Dictionary<string, object> { { "spcQueryContext", context } });
            var repository = container.Resolve<ISpcQueryRepository<object>>(new Dictionary<string, object> { { "spcQueryUnitOfWork", unitOfWork } });
            return container.Resolve<ISpcQueryService<object>>(new Dictionary<string, object> { { "spcQueryRepository", repository }, { "spcQueryUnitOfWork", unitOfWork } });
        }

        private static ModelPrefilterItems Prefilter()
        {
            var items = new ModelPrefilterItems();
            // First marks the item that starts the WHERE clause; its range 2..5 becomes two
            // inclusive comparisons.
            items.PreFilterItems.Add(new BaseQueryItemInteger { FieldName = "meas.MEAS_MeasurementNr", StartValue = 2, EndValue = 5, First = true });
            // With FilterClause false, this item joins the previous one with OR, as the first test
            // expects.
            items.PreFilterItems.Add(new BaseQueryItemSelection { FieldName = "forms.FORM_Name", SelectedValue = "O'Brien", FilterClause = false });
            return items;
        }

        [Fact]
        public void AResultPageQueryIsBuiltFromThePrefilterItems()
        {
            // Paging example: StartIndex 30 skips rows 1 to 30, and EndIndex 30 takes the next 30.
            // That gives RowNr > 30 and an exclusive upper bound of 30 + 30 + 1 = 61, so rows 31
            // to 60 are returned.
            var filter = new ModelResultEntityFilter { StartIndex = 30, EndIndex = 30, SortingFieldName = "meas.MEAS_StartDate", SortingFieldValue = "desc" };
            var template = SpcQueryRules.GetSpcQueryResultWithFiltersSqlBuilderTemplate(Prefilter(), filter);

            Assert.Contains("ROW_NUMBER() OVER(ORDER BY meas.MEAS_StartDate DESC) RowNr", template.RawSql);
            // The apostrophe in the selected value is doubled inside the SQL string literal.
            Assert.Contains("WHERE ((meas.MEAS_MeasurementNr >= 2 AND meas.MEAS_MeasurementNr <= 5) OR (forms.FORM_Name = 'O''Brien')) )", template.RawSql);
            Assert.Contains("WHERE RowNr > 30 AND RowNr < 61", template.RawSql);
        }

        [Fact]
        public void ASortingThatIsNoFieldNameFallsBackToTheSampleNumber()
        {
            // Neither the sorting name nor the direction is accepted. The sort falls back to the
            // sample number ascending, and default paging gives rows 1 to 30.
            var filter = new ModelResultEntityFilter { SortingFieldName = "1; DROP TABLE x", SortingFieldValue = "sideways" };
            var sql = SpcQueryRules.GetSpcQueryResultWithFiltersSqlBuilderTemplate(new ModelPrefilterItems(), filter).RawSql;

            Assert.Contains("ORDER BY SAMP_SampNr ASC", sql);
            Assert.Contains("WHERE RowNr > 0 AND RowNr < 31", sql);
            // With no sample field filters, the pivot join is left out entirely.
            Assert.DoesNotContain("pivotTable", sql);
        }

        [Fact]
        public void ASampleFieldFilterJoinsTheFieldPivot()
        {
            var items = new ModelPrefilterItems();
            // CreateFieldPreQuery supplies the pivot subquery. The prompt name becomes the
            // bracketed pivot column, and the field name becomes its alias in the WHERE clause.
            items.PreFilterItems.Add(new BaseQueryItemSelection
            {
                FieldName = "SampleType", PromptName = "Sample type", SelectedValue = "sand", First = true,
                PreQueryString = QueryItemHelpers.CreateFieldPreQuery(3, "Sample type")
            });
            // The count template gets the same joins and filters as the result page query.
            var sql = SpcQueryRules.GetSpcQueryResultCountWithFiltersSqlBuilderTemplate(items).RawSql;

            Assert.Matches(@"INNER JOIN\s+\(\s+SELECT \* FROM", sql);
            Assert.Contains("max(pivotTable.[Sample type]) SampleType", sql);
            Assert.Contains("FOR FIELD_Name IN ([Sample type])", sql);
            Assert.Contains("WHERE ( SampleType = 'sand')", sql);
        }

        [Fact]
        public void StoredQuerySettingsKeepTheFilterButNotTheLoader()
        {
            var items = Prefilter();
            ((BaseQueryItemSelection)items.PreFilterItems[1]).LoadItemsSource = x => x.ItemsSource = new List<object>();

            // A serialize and deserialize round trip keeps the selected value but drops the
            // delegate that loads the items source.
            var copy = items.Serialize().Deserialize<ModelPrefilterItems>();

            var selection = (BaseQueryItemSelection)copy.PreFilterItems[1];
            Assert.Equal("O'Brien", selection.SelectedValue);
            Assert.Null(selection.LoadItemsSource);
        }

        [Fact]
        public void StoredBytesBuildOnlyQuerySettings()
        {
            var items = Prefilter();
            items.DynamicColumns.Add(new BaseQueryItemDate { FieldName = "meas.MEAS_StartDate", StartDate = new System.DateTime(2020, 3, 1) });
            items.HiddenColumns.Add("Unit");

            // The round trip keeps dynamic columns, with their concrete item type and date, and
            // the hidden column names.
            var copy = items.Serialize().Deserialize<ModelPrefilterItems>();

            Assert.Equal(new System.DateTime(2020, 3, 1), ((BaseQueryItemDate)copy.DynamicColumns[0]).StartDate);
            Assert.Equal("Unit", copy.HiddenColumns.Single());
            // Bytes that hold something other than query settings deserialize to null instead of
            // an object.
            Assert.Null(new System.Collections.ArrayList { "O'Brien" }.Serialize().Deserialize<object>());
        }

        [Fact]
        public void AnExportedQueryImportsWithItsSettings()
        {
            var service = ResolveQueryService();
            var file = Path.Combine(Path.GetTempPath(), "QUER_" + System.Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                var entity = new ModelQueryEntity { QueryNr = 7, Name = "Shear lot 4", UserUnitSettings = true, ReportName = "ReportMeasurements.mrt" };
                // Export writes only to the file, so it succeeds even though the database cannot
                // be reached.
                Assert.True(service.ExportSPCQuery(entity, new byte[] { 1, 2 }, new byte[] { 3 }, file));

                var imported = service.ImportSPCQuery(file);
                Assert.Equal("Shear lot 4", imported.Name);
                // The query bytes and unit settings bytes come back exactly as exported.
                Assert.Equal(new byte[] { 1, 2 }, imported.Query);
                Assert.Equal(new byte[] { 3 }, imported.UnitSettings);
                Assert.True(imported.UserUnitSettings);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACloneOfADateOrNumberFilterFiltersTheSameRange()
        {
            var dates = new BaseQueryItemDate { FieldName = "meas.MEAS_StartDate", StartDate = new System.DateTime(2020, 3, 1), EndDate = new System.DateTime(2020, 3, 31) };
            var numbers = new BaseQueryItemInteger { FieldName = "meas.MEAS_MeasurementNr", StartValue = 2, EndValue = 5 };

            // A clone must produce the same query string as its source, so it filters the same
            // range.
            Assert.Equal(dates.QueryString, dates.Clone().QueryString);
            Assert.Equal(numbers.QueryString, numbers.Clone().QueryString);
        }

        [Fact]
        public void ADatabaseThatCannotBeReachedGivesNoQueries()
        {
            var service = ResolveQueryService();

            // With the connection refused, every call returns an empty result: an empty list, null
            // and false. None of them throws.
            Assert.Empty(service.GetAllSpcQueries());
            Assert.Null(service.TryGetUnitSettingsAndQuerySettingsForQueryNr(1));
            Assert.False(service.DeleteSPCQuery(1));
        }
    }
}
