/*
 * Builds the replies and tool-side requests that pass between the GEM300 host messages and the
 * tool. The reply helpers work on ReplyBase and ReplyWithErrorListBase: success means AckCode 0,
 * while the not-implemented and sync-later refusals set AckCode 1 and replace the error list with
 * one error of code 999 or 998. Both the full and the simple PRJobCreate request reduce to their
 * PRJob, which one shared converter turns into a carrier or a substrate job request. A
 * CreateSubstrate request becomes a CreateSubstratesRequest with one Substrate per host entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;
using PRIDALIN.FabLink.API.GEM300.JobManagement.Requests;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
    internal static class MessageExtensions
    {
        /// <summary>Error code of a request the tool has no handler for.</summary>
        internal const ulong NotImplementedErrorCode = 999;

        /// <summary>Error code of a synchronization the tool asks the host to repeat later.</summary>
        internal const ulong SyncLaterErrorCode = 998;

        /// <summary>
        /// A null reply counts as failed, as does any AckCode other than 0, for example the 1 set
        /// by NotImplemented or SetSyncLaterError.
        /// </summary>
        public static bool IsSucceeded(this ReplyBase reply) => reply != null && reply.AckCode == 0;

        /// <summary>Copies the errors of a reply into a result's error list; no list adds nothing.</summary>
        public static void AddErrors(this IEnumerable<ReplyErrorListError> errors, IList<ReplyError> target)
        {
            // Each error's Code and Text become a new ReplyError; target is only touched when
            // errors is not null.
            errors?.ForEach(error => target.Add(new ReplyError(error.Code, error.Text)));
        }

        /// <summary>
        /// Fills a reply for a request nobody registered a handler for: the request's DATAID and
        /// Name, AckCode 1 and one error naming the request.
        /// </summary>
        public static T NotImplemented<T>(this T reply, string requestName, uint dataId) where T : ReplyWithErrorListBase
        {
            reply.DATAID = dataId;
            reply.AckCode = 1;
            // Name is looked up by reflection on the reply's runtime type, so a reply without such
            // a property, or with a Name that is not an enum, keeps it unset.
            var name = reply.GetType().GetProperty("Name");
            // Enum.IsDefined throws on null and matches names case-sensitively, hence the null
            // guard; Enum.Parse below runs only for a defined name, so it cannot throw. Example:
            // requestName "PRJobCreate" sets Name only if the enum has a member spelled exactly
            // that way.
            if (name != null && name.PropertyType.IsEnum && Enum.IsDefined(name.PropertyType, requestName ?? string.Empty))
            {
                name.SetValue(reply, Enum.Parse(name.PropertyType, requestName));
            }
            // Any error list already on the reply is replaced, not extended.
            reply.ErrorList = new[] { new ReplyErrorListError { Code = NotImplementedErrorCode, Text = $"The request {requestName} is not implemented by the tool." } };
            return reply;
        }

        /// <summary>Refuses a synchronization request for now: AckCode 1 and an error asking to retry later.</summary>
        public static void SetSyncLaterError(this ReplyWithErrorListBase reply)
        {
            // Unlike NotImplemented, DATAID and Name are left as they are; only the acknowledge
            // and the error list change.
            reply.AckCode = 1;
            reply.ErrorList = new[] { new ReplyErrorListError { Code = SyncLaterErrorCode, Text = "The tool is not ready to synchronize; please try again later." } };
        }

        public static RecipeParameter ToXml(this JobManager_RecipeVariable variable)
        {
            return new RecipeParameter(variable.Name, variable.Value.SemiToObject(variable.Format));
        }

        /// <summary>
        /// The full and the simple PRJobCreate request share one conversion of their PRJob; a null
        /// PRJob fails inside it when its ID is read.
        /// </summary>
        public static CarrierJobCreateRequest CarrierToTool(this JobManager_PRJobCreate_JmToTool_Request request) => request.PRJob.CarrierToTool();

        public static SubstrateJobCreateRequest SubstrateToTool(this JobManager_PRJobCreate_JmToTool_Request request) => request.PRJob.SubstrateToTool();

        public static CarrierJobCreateRequest CarrierToTool(this JobManager_SimplePRJobCreate_JmToTool_Request request) => request.PRJob.CarrierToTool();

        public static SubstrateJobCreateRequest SubstrateToTool(this JobManager_SimplePRJobCreate_JmToTool_Request request) => request.PRJob.SubstrateToTool();

        private static CarrierJobCreateRequest CarrierToTool(this JobManager_PRJob_ToolToJm job)
        {
            var request = new CarrierJobCreateRequest(job.ID, job.RecMethod.ToRecipeMethod(), job.RcpSpec) { AutoStart = job.Autostart.ToBool() };
            request.RecipeParameters.AddFromXml(job.RecVariableList);
            // A missing MaterialList passes null on instead of throwing here; carrier and
            // substrate jobs differ only in which collection the material list fills.
            request.Carriers.AddFromXml(job.MaterialList?.Items);
            return request;
        }

        private static SubstrateJobCreateRequest SubstrateToTool(this JobManager_PRJob_ToolToJm job)
        {
            var request = new SubstrateJobCreateRequest(job.ID, job.RecMethod.ToRecipeMethod(), job.RcpSpec) { AutoStart = job.Autostart.ToBool() };
            request.RecipeParameters.AddFromXml(job.RecVariableList);
            request.Substrates.AddFromXml(job.MaterialList?.Items);
            return request;
        }

        /// <summary>The substrates the host asks the tool to create.</summary>
        public static CreateSubstratesRequest ToToolRequest(this SubstrateManager_CreateSubstrate_Request request)
        {
            // A null SubstrateList gives a request with no substrates. Null location, source and
            // destination become empty strings, while LotId and the other identifiers stay null.
            // The three state bytes are cast straight to their enums, so a byte with no enum
            // member keeps its number; the optional bytes become null when their Specified flag is
            // false, and a null history becomes an empty list.
            return new CreateSubstratesRequest((request.SubstrateList ?? new SubstrateManager_Substrate[0]).Select(s => new Substrate
            {
                SubstrateIdentifier = s.ID,
                LocationIdentifier = s.SubstLocID ?? string.Empty,
                Source = s.SubstSource ?? string.Empty,
                Destination = s.SubstDestination ?? string.Empty,
                LotId = s.LotID,
                AcquiredIdentifier = s.AcquiredID,
                BatchLocationIdentifier = s.BatchLocID,
                PositionInBatch = s.SubstPosInBatch,
                TransportState = (SubstrateTransportState)s.SubstState,
                ProcessingState = (SubstrateProcessingState)s.SubstProcState,
                IdReadingState = (SubstrateIdReadingState)s.SubstIDStatus,
                MaterialStatus = s.MaterialStatusSpecified ? s.MaterialStatus : (byte?)null,
                Type = s.SubstTypeSpecified ? s.SubstType : (byte?)null,
                Usage = s.SubstUsageSpecified ? s.SubstUsage : (byte?)null,
                History = s.SubstHistory?.Select(h => new SubstrateHistoryEntry(h.ID, h.TimeIn) { TimeOut = h.TimeOut }).ToList() ?? new List<SubstrateHistoryEntry>(),
            }));
        }
    }
}
