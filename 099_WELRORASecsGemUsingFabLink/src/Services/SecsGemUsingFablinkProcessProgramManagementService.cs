/*
 * Connects SECS/GEM process-program (recipe) messages from the host interface to the bond tester
 * held by a SecsGemImplUsingFabLink instance. Initialization stores that instance, obtains the
 * process program management object and registers async handlers for incoming host requests. Each
 * handler runs its work on a long-running task and turns the tester's recipe lookups into reply
 * acknowledge codes or recipe data. The other methods send requests from the equipment toward the
 * host through the same management object. Initialization must come first, because both the
 * handlers and the outbound methods read the two stored fields.
 */
using System;
using System.Windows;
using System.Threading;
using System.Net.Sockets;
using System.Xml.XPath;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using PRIDALIN.FabLink.API;
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.PPM;

using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    /// <summary>
    /// Holds no recipe data of its own; recipe names and contents come from the tester reached
    /// through the stored implementation object.
    /// </summary>
    public class SecsGemUsingFablinkProcessProgramManagementService : ISecsGemUsingFablinkProcessProgramManagementService
    {
        #region Fields
        /// <summary>
        /// Supplies the tester, the shared recipe-name list and the currently selected recipe.
        /// </summary>
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
        /// <summary>
        /// Set only when initialization receives a non-null host interface; the outbound methods
        /// call through it.
        /// </summary>
        private IProcessProgramManagement _processProgramManagement;
        #endregion

        #region Methods
        #region EventHandlers
        /// <summary>
        /// Call this before any other member. With a null host interface only the implementation
        /// object is stored and no handler is registered.
        /// </summary>
        public void InitializeSecsGemUsingFablinkProcessProgramManagementService(IHostInterfaceCommunication hostInterfaceCommunication, SecsGemImplUsingFabLink secsGemImplUsingFabLink)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;

            if (hostInterfaceCommunication != null)
            {
                _processProgramManagement = hostInterfaceCommunication.GetProcessProgramManagement();

                // Each Register call returns the management object, so the calls chain. Host
                // transfer (download) requests are routed to
                // OnUnformattedProcessProgramDownloadRequest.
                _processProgramManagement.Register(new Func<ProcessProgramDirectoryRequest, Task<ProcessProgramDirectoryReply>>(OnProcessProgramDirectoryRequest))
                                         .Register(new Func<UnformattedProcessProgramQueryRequest, Task<UnformattedProcessProgramQueryReply>>(OnUnformattedProcessProgramQueryRequest))
                                         .Register(new Func<ProcessProgramLoadInquireRequest, Task<ProcessProgramLoadInquireReply>>(OnProcessProgramLoadInquire))
                                         .Register(new Func<ProcessProgramDeleteRequest, Task<ProcessProgramDeleteReply>>(OnProcessProgramDeleteRequest))
                                         .Register(new Func<ProcessProgramAvailabilityRequest, Task<ProcessProgramAvailabilityReply>>(OnProcessProgramAvailabilityRequest))
                                         .Register(new Func<UnformattedProcessProgramTransferRequest, Task<UnformattedProcessProgramTransferReply>>(OnUnformattedProcessProgramDownloadRequest));
            }
        }
        #endregion

        /// <summary>
        /// Starts an upload inquiry for the selected recipe and discards the task, so neither the
        /// reply nor an exception is observed here. Nothing is sent when the implementation object
        /// or the selection is null.
        /// </summary>
        public void UploadRecipeToSecsGemHost()
        {
            if (_secsGemImplUsingFabLink != null && _secsGemImplUsingFabLink.SelectedRecipe != null)
            {
                _ = _processProgramManagement.InquireProcessProgramUpload(new ProcessProgramLoadInquireRequest()
                {
                    Length = _secsGemImplUsingFabLink.SelectedRecipe.Length,
                    ProcessProgramName = _secsGemImplUsingFabLink.SelectedRecipe
                });
            }
        }

        #region Methods
        /// <summary>
        /// Rebuilds the shared recipe-name list from the tester and returns it. If the tester does
        /// not exist yet, the exception leaves through the returned task, tagged with the
        /// EquipmentNotInitialized classification.
        /// </summary>
        protected virtual async Task<ProcessProgramDirectoryReply> OnProcessProgramDirectoryRequest(ProcessProgramDirectoryRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                if (_secsGemImplUsingFabLink._bondTester == null)
                {
                    throw new SecsGemUsingFablinkException("Please retry after equipment has finished initialization", ApplicationErrors.WaitUntilEquipmentHasFinishedInitialization)
                    {
                        SecsGemErrorClassification = UtilsManaged.SecsGemErrorClassification.EquipmentNotInitialized
                    };
                }

                // The list is cleared first so that recipes removed from the tester do not stay in
                // the reply.
                _secsGemImplUsingFabLink.RecipeList.Clear();

                foreach (AutomationRecipe automationRecipe in _secsGemImplUsingFabLink._bondTester.GetAutomationRecipes())
                {
                    _secsGemImplUsingFabLink.RecipeList.Add(automationRecipe.Name);
                }

                return new ProcessProgramDirectoryReply(_secsGemImplUsingFabLink.RecipeList);

            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        
        protected virtual async Task<UnformattedProcessProgramQueryReply> OnUnformattedProcessProgramQueryRequest(UnformattedProcessProgramQueryRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // The lookup uses the trimmed name, but the reply echoes the name as received.
                    // For example, " R1 " looks up "R1" and replies with " R1 ".
                    string sRecipeName = request.ProcessProgramName.Trim();
                    byte[] binContent = _secsGemImplUsingFabLink._bondTester.GetRecipeByName(sRecipeName);

                    return new UnformattedProcessProgramQueryReply(request.ProcessProgramName, binContent)
                    {
                        BodyFormat = ProcessProgramBodyFormat.BlockDataChunk
                    };
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unknown name or a missing tester, is passed to the
                    // shared handler and answered with an empty reply.
                    Utils.HandleException(ex, false);
                    return new UnformattedProcessProgramQueryReply();
                }

            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// Answers whether the host may send a recipe with this name. Null or empty content means
        /// no such recipe exists, so the reply is Accept. Existing content gives
        /// DeclineAlreadyExists.
        /// </summary>
        protected virtual async Task<ProcessProgramLoadInquireReply> OnProcessProgramLoadInquire(ProcessProgramLoadInquireRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    byte[] binContent = _secsGemImplUsingFabLink._bondTester.GetRecipeByName(request.ProcessProgramName);
                    if (binContent == null || binContent.Length == 0)
                    {
                        return new ProcessProgramLoadInquireReply(ProcessProgramLoadInquireAcknowledgeCode.Accept);
                    }

                    return new ProcessProgramLoadInquireReply(ProcessProgramLoadInquireAcknowledgeCode.DeclineAlreadyExists);
                }
                catch (Exception)
                {
                    // A failed lookup counts as the recipe not existing, so the inquiry is
                    // accepted.
                    return new ProcessProgramLoadInquireReply(ProcessProgramLoadInquireAcknowledgeCode.Accept);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// Stores the host-sent content in the tester under the requested name. A false result or
        /// any exception is answered with DeclineFailedLoadProcessProgramLength.
        /// </summary>
        protected virtual async Task<UnformattedProcessProgramTransferReply> OnUnformattedProcessProgramDownloadRequest(UnformattedProcessProgramTransferRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    string recipeFileName = request.ProcessProgramName;

                    // Result blocks this worker thread until the import task finishes. A fault in
                    // that task arrives as an AggregateException and is handled by the catch
                    // below.
                    bool downloadSuccessful = _secsGemImplUsingFabLink._bondTester.UploadRecipeToImport(recipeFileName, request.Content).Result;
                    if (downloadSuccessful)
                        return new UnformattedProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode.Acknowledge);
                    else
                        return new UnformattedProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode.DeclineFailedLoadProcessProgramLength);
                }
                catch (Exception Ex)
                {
                    Utils.HandleException(Ex, false);
                    return new UnformattedProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode.DeclineFailedLoadProcessProgramLength);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Works in two passes. First every name must resolve to non-empty content; the first
        /// missing or failing name returns DeclineNotFound before anything is deleted. Only then
        /// are all names deleted. An empty name list is acknowledged without deleting anything.
        /// </summary>
        protected virtual async Task<ProcessProgramDeleteReply> OnProcessProgramDeleteRequest(ProcessProgramDeleteRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                foreach (String recipeName in request.ProcessProgramNames)
                {
                    try
                    {
                        byte[] binContent = _secsGemImplUsingFabLink._bondTester.GetRecipeByName(recipeName);
                        if (binContent == null || binContent.Length == 0)
                        {
                            return new ProcessProgramDeleteReply(ProcessProgramDeleteAcknowledgeCode.DeclineNotFound);
                        }
                    }
                    catch
                    {
                        return new ProcessProgramDeleteReply(ProcessProgramDeleteAcknowledgeCode.DeclineNotFound);
                    }
                }

                // This second loop runs only after every name passed the check above.
                foreach (string recipeName in request.ProcessProgramNames)
                {
                    _secsGemImplUsingFabLink._bondTester.DeleteRecipeByName(recipeName);
                }

                return new ProcessProgramDeleteReply(ProcessProgramDeleteAcknowledgeCode.Acknowledge);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the host whether it accepts a program of this name with a declared length of 1000.
        /// The transfer request, sent with null content, follows only on Accept; otherwise the
        /// method ends without sending it.
        /// </summary>
        protected virtual async Task UploadProcessProgram(string processProgramName)
        {
            var uploadInquireResult = await _processProgramManagement.InquireProcessProgramUpload(new ProcessProgramLoadInquireRequest(processProgramName, 1000)).ConfigureAwait(false);

            if (uploadInquireResult.AcknowledgeCode == ProcessProgramLoadInquireAcknowledgeCode.Accept)
            {
                var uploadResult = await _processProgramManagement.UploadProcessProgram(new UnformattedProcessProgramTransferRequest(processProgramName, null)).ConfigureAwait(false);
                var ackCode = uploadResult.AcknowledgeCode;
            }
        }

        /// <summary>
        /// Requests the named program from the host and returns the Content of the host's reply.
        /// </summary>
        protected virtual async Task<byte[]> DownloadProcessProgram(string processProgramName)
        {
            UnformattedProcessProgramQueryReply downloadResult = await _processProgramManagement.DownloadProcessProgram(new UnformattedProcessProgramQueryRequest(processProgramName)).ConfigureAwait(false);
            return downloadResult.Content;
        }

        /// <summary>
        /// Passes the host's availability reply through unchanged.
        /// </summary>
        protected virtual async Task<ProcessProgramAvailabilityReply> RequestProcessProgramAvailability(string processProgramName)
        {
            var result = await _processProgramManagement.RequestProcessProgramAvailability(new ProcessProgramAvailabilityRequest(processProgramName)).ConfigureAwait(false);

            return result;
        }
         
        /// <summary>
        /// Replies to the host for the requested name with both numeric fields set to zero,
        /// whatever the name is.
        /// </summary>
        protected virtual async Task<ProcessProgramAvailabilityReply> OnProcessProgramAvailabilityRequest(ProcessProgramAvailabilityRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                return new ProcessProgramAvailabilityReply(request.ProcessProgramName, 0ul, 0ul);

            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// Declines every transfer request with DeclineRequestHostNotAllowed.
        /// </summary>
        protected virtual async Task<UnformattedProcessProgramTransferReply> OnUnformattedProcessProgramTransferRequest(UnformattedProcessProgramTransferRequest request)
        {
            return await Task.Factory.StartNew(() =>
            {
                return new UnformattedProcessProgramTransferReply(ProcessProgramTransferAcknowledgeCode.DeclineRequestHostNotAllowed);
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the host a deletion notice for the named program through the management object.
        /// </summary>
        protected virtual void NotifyProcessProgramDeletion(string processProgramName)
        {
            _processProgramManagement.NotifyProcessProgramDeletion(processProgramName);
        }
        #endregion
        #endregion
    }
}
