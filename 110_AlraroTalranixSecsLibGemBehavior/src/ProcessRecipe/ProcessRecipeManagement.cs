/*
 * Handles the equipment side of SECS stream 7 recipe exchange: it answers host requests to
 * inquire, send, fetch, delete, list and format process programs, and it can send or request a
 * program itself. Each storage step goes either to files under the configured recipe directory or,
 * when ExternalPPManagement is set, to event handlers that supply bodies, names and acknowledge
 * codes. Incoming host primaries and replies to equipment primaries both arrive through
 * PostSecsMessage. Replies signal reset events, which ProcessProgramSend and ProcessProgramRequest
 * reset before sending and then wait on. SetMessageHandler must be called before any reply or
 * request is sent.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Transaction;
using System.Threading;
using System.IO;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Data.Messages;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe
{
    public class ProcessRecipeManagement : IMessageConsumer, IProcessRecipeManagement
    {
        /// <summary>
        /// Created on first access to Instance and reused after that.
        /// </summary>
        private static ProcessRecipeManagement instance;

        private MessageHandler messageHandler;
        private ILogger logger;

        public static ProcessRecipeManagement Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ProcessRecipeManagement();
                }

                return instance;
            }
        }

        /// <summary>
        /// When true, load, save, delete, listing and grant checks are delegated to the events
        /// below instead of touching the recipe directory.
        /// </summary>
        public bool ExternalPPManagement { get; set; }

        /// <summary>
        /// Each event is set by ProcessMessage when the matching secondary (S7F2, F4, F6, F24, F26)
        /// arrives for a transaction this side opened.
        /// </summary>
        private ManualResetEvent s7f2 = new ManualResetEvent(false);
        private ManualResetEvent s7f4 = new ManualResetEvent(false);
        private ManualResetEvent s7f6 = new ManualResetEvent(false);
        private ManualResetEvent s7f24 = new ManualResetEvent(false);
        private ManualResetEvent s7f26 = new ManualResetEvent(false);

        private ProcessRecipeManagement() 
        {
            logger = LogManager.GetInstance().CreateLogger("RecipeMgmt");
            logger.Debug("Create recipe management module");
        }

        /// <summary>
        /// Raised with LoadInquire during an S7F1 in external mode, and with Download after a local
        /// file save.
        /// </summary>
        public event EventHandler<ProcessRecipeEventArgs> ProcessRecipeEvent;
        protected virtual void OnProcessRecipeEvent(ProcessRecipeEventArgs e)
        {
            if (ProcessRecipeEvent != null)
            {
                ProcessRecipeEvent(this, e);
            }
        }

        /// <summary>
        /// An external handler must put the requested body into PPBODY; it becomes the S7F6 body or
        /// the data sent by ProcessProgramSend.
        /// </summary>
        public event EventHandler<RecipeDataEventArgs> LoadRecipeDataEvent;
        protected virtual void OnLoadRecipeDataEvent(RecipeDataEventArgs e)
        {
            if (LoadRecipeDataEvent != null)
            {
                LoadRecipeDataEvent(this, e);
            }
        }

        /// <summary>
        /// An external handler stores the body and sets Ack, which answers S7F3;
        /// ProcessProgramRequest also raises it but does not read Ack.
        /// </summary>
        public event EventHandler<RecipeDataAckEventArgs> SaveRecipeDataEvent;
        protected virtual void OnSaveRecipeDataEvent(RecipeDataAckEventArgs e)
        {
            if (SaveRecipeDataEvent != null)
            {
                SaveRecipeDataEvent(this, e);
            }
        }

        /// <summary>
        /// A handler fills MDLN and SOFTREV for the S7F26 reply to a host S7F25.
        /// </summary>
        public event EventHandler<FormattedPPEventArgs> FormattedProcessProgramRequest;
        protected virtual void OnFormattedProcessProgramRequest(FormattedPPEventArgs e)
        {
            FormattedProcessProgramRequest?.Invoke(this, e);
        }

        /// <summary>
        /// A handler sets ACK, which becomes the S7F24 reply to a formatted program sent by the
        /// host.
        /// </summary>
        public event EventHandler<FormattedPPAckEventArgs> FormattedProcessProgramSend;
        protected virtual void OnFormattedProcessProgramSend(FormattedPPAckEventArgs e)
        {
            FormattedProcessProgramSend?.Invoke(this, e);
        }

        /// <summary>
        /// An external handler deletes the listed IDs and sets Ack for the S7F18 reply.
        /// </summary>
        public event EventHandler<DeletePPEventArgs> DeleteProcessProgramRequest;
        protected virtual void OnDeletePPRequest(DeletePPEventArgs e)
        {
            if (DeleteProcessProgramRequest != null)
            {
                DeleteProcessProgramRequest(this, e);
            }
        }

        /// <summary>
        /// An external handler fills PPList, which is used for S7F20 replies, for deleting every
        /// program, and by GetRecipeNames.
        /// </summary>
        public event EventHandler<EPPDEventArgs> CurrentEPPDRequest;

        protected virtual void OnCurrentEPPDRequest(EPPDEventArgs e)
        {
            if (CurrentEPPDRequest != null)
            {
                CurrentEPPDRequest(this, e);
            }
        }

        public void SetMessageHandler(MessageHandler handler)
        {
            messageHandler = handler;
        }

        /// <summary>
        /// Processing happens synchronously on the caller's thread, including any reply send.
        /// </summary>
        public void PostSecsMessage(Transaction transaction)
        {
            ProcessMessage(transaction);
        }

        /// <summary>
        /// Routes messages tagged EquipmentProcessProgram to this consumer.
        /// </summary>
        public virtual MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.EquipmentProcessProgram;
        }

        private void ProcessMessage(Transaction transaction)
        {
            try
            {
                // An open transaction is a host primary that needs a reply here; otherwise it is a
                // reply to a primary this side sent.
                if (transaction.IsOpen)
                {
                    //ProcessProgramLoadInquire
                    if (transaction.Primary.IsMessage(7, 1))
                    {
                        // The body is a list of PPID and length; the length is parsed from the
                        // item's text, and the grant status becomes the S7F2 reply.
                        logger.Info("ProcessProgramLoadInquire");
                        ListItem rootList = transaction.Primary.Item as ListItem;

                        AsciiItem ppid = rootList[0] as AsciiItem;
                        int length = int.Parse(rootList[1].ToString());

                        ProcessProgramGrantStatus grant = GetPPGrantStatus(ppid.Value, length);
                        transaction.AddSecondary(ProcessProgramLoadGrantMessage.Create(grant));

                        // A reply is sent only if AddSecondary produced a secondary.
                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 10000);
                        }
                    }
                    //ProcessProgramSend
                    else if (transaction.Primary.IsMessage(7, 3))
                    {
                        // The body is a list of PPID and a binary PPBODY; the save result becomes
                        // the S7F4 acknowledge.
                        ListItem rootList = transaction.Primary.Item as ListItem;
                        AsciiItem ppid = rootList[0] as AsciiItem;
                        BinaryItem ppbody = rootList[1] as BinaryItem;
                        logger.Info("Process program send from the host");

                        AcknowledgeCodeS7 ack = SaveRecipeData(ppid.Value, ppbody.Data);

                        transaction.AddSecondary(ProcessProgramAckMessage.Create(ack));

                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 10000);
                        }
                    }
                    //Process program request
                    else if (transaction.Primary.IsMessage(7, 5))
                    {
                        // If the body is not an ASCII PPID, no secondary is added, so nothing is
                        // sent; a body that fails to load is passed on as null.
                        logger.Info("Process program request");
                        AsciiItem ppid = transaction.Primary.Item as AsciiItem;
                        if (ppid != null)
                        {
                            byte[] body = LoadRecipeData(ppid.Value);
                            transaction.AddSecondary(ProcessProgramDataMessage.Create(ppid.Value, body));
                        }

                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 50000);
                        }
                    }
                    //Delete process program from host
                    else if (transaction.Primary.IsMessage(7, 17))
                    {
                        // A body that is not a list is answered with FileError; an empty list
                        // means every program is deleted.
                        logger.Info("Process program deletion by host");
                        AcknowledgeCodeS7 ack = AcknowledgeCodeS7.FileError;
                        ListItem list = transaction.Primary.Item as ListItem;
                        if (list != null)
                        {
                            ack = DeleteProcessProgram(list);
                        }
                        transaction.AddSecondary(DeleteProcessProgramAckMessage.Create(ack));
                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 5000);
                        }
                    }
                    //Current EPPD
                    else if (transaction.Primary.IsMessage(7, 19))
                    {
                        // Replies with the current recipe names, which come from the directory or
                        // the external handler.
                        IList<string> list = GetRecipeNames();
                        transaction.AddSecondary(CurrentEppdDataMessage.Create(list));
                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 45000);
                        }
                    }

                    //Process program formatted
                    else if (transaction.Primary.IsMessage(7, 23))
                    {
                        // Expects a list of PPID, MDLN, SOFTREV and a list of pairs of CCODE and a
                        // parameter list; each parameter is kept as its ToString text.
                        logger.Info("Formatted Process program send from the host");
                        ListItem rootList = transaction.Primary.Item as ListItem;

                        string PPID = (rootList[0] as AsciiItem).Value;
                        string MDLN = (rootList[1] as AsciiItem).Value;
                        string SOFTREV = (rootList[2] as AsciiItem).Value;

                        Dictionary<string, List<string>> CCODEList = new Dictionary<string, List<string>>();

                        foreach (ListItem ccodeList in rootList[3] as ListItem)
                        {
                            List<string> parameters = new List<string>();
                            string CCODE = (ccodeList[0] as AsciiItem).Value;

                            foreach (Item item in ccodeList[1] as ListItem)
                            {
                                parameters.Add(item.ToString());
                            }

                            // A repeated CCODE makes Dictionary.Add throw, which the outer catch
                            // logs, so no acknowledge is sent.
                            CCODEList.Add(CCODE, parameters);
                        }

                        FormattedPPAckEventArgs args = new FormattedPPAckEventArgs(PPID, MDLN, SOFTREV, CCODEList);
                        OnFormattedProcessProgramSend(args);
                        transaction.AddSecondary(FormattedProcessProgramAcknowledge.Create(args.ACK));

                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            messageHandler.SendMessage(transaction, 45000);
                        }
                    }

                    //Process program request formatted
                    else if (transaction.Primary.IsMessage(7, 25))
                    {
                        // Only PPID, MDLN and SOFTREV go into the reply, and it is sent only while
                        // communication is established.
                        string PPID = (transaction.Primary.Item as AsciiItem).Value;
                        FormattedPPEventArgs fArgs = new FormattedPPEventArgs(PPID);
                        OnFormattedProcessProgramRequest(fArgs);

                        string MDLN = fArgs.MDLN;
                        string SOFTREV = fArgs.SOFTREV;

                        ListItem PPArargs = new ListItem(new AsciiItem(PPID), new AsciiItem(MDLN), new AsciiItem(SOFTREV));
                        transaction.AddSecondary(FormattedProcessProgramData.Create(PPArargs));

                        if (transaction.Secondary != null)
                        {
                            logger.Debug(transaction.Secondary.ToShortString());
                            if (CommunicationStateModel.Instance.IsCommunicating)
                            {
                                messageHandler.SendMessage(transaction, 45000);
                            }
                        }
                    }
                }
                else
                {
                    // Setting the event wakes any method waiting on that reply;
                    // transaction.Secondary already holds the reply it will read.
                    if (transaction.Secondary.IsMessage(7, 2))
                    {
                        s7f2.Set();
                    }
                    else if (transaction.Secondary.IsMessage(7, 4))
                    {
                        s7f4.Set();
                    }
                    else if (transaction.Secondary.IsMessage(7, 6))
                    {
                        s7f6.Set();
                    }
                    else if (transaction.Secondary.IsMessage(7, 24))
                    {
                        s7f24.Set();
                    }
                    else if (transaction.Secondary.IsMessage(7, 26))
                    {
                        s7f26.Set();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a malformed body failing a cast or index, is logged by
                // its message, and nothing is sent for the transaction.
                logger.Error(e.Message);
            }
        }

        /// <summary>
        /// Turns the S7F17 list into PPIDs and deletes them through the external handler or from
        /// disk, returning the S7F18 code.
        /// </summary>
        private AcknowledgeCodeS7 DeleteProcessProgram(ListItem list)
        {
            string[] ppids;
            if (list.Length == 0)
            {
                logger.Info("Delete all process programs");
                // The full name list comes from GetRecipeNames, so it follows the same local or
                // external source.
                ppids = new List<string>(GetRecipeNames()).ToArray();
            }
            else
            {
                int count = 0;
                ppids = new string[list.Items.Count];

                foreach (Item item in list.Items)
                {
                    AsciiItem ppid = item as AsciiItem;
                    if (ppid == null)
                    {
                        // Any non-ASCII entry rejects the whole request before anything is
                        // deleted.
                        return AcknowledgeCodeS7.RecipeDoesNotExit;
                    }
                    ppids[count] = ppid.Value;
                    logger.Info("Delete process program " + ppids[count]);
                    ++count;
                }
            }

            if (ExternalPPManagement)
            {
                DeletePPEventArgs args = new DeletePPEventArgs(ppids);
                OnDeletePPRequest(args);
                return args.Ack;
            }

            try
            {
                string dir = EquipmentConfiguration.Instance.RecipeDirectory;
                // The extension comes from the filter, so a filter of "*.rcp" makes PPID "A" map
                // to file "A.rcp".
                string ext = Path.GetExtension(EquipmentConfiguration.Instance.RecipeFilter);

                for (int i = 0; i < ppids.Length; ++i)
                {
                    string fileName = GetRecipeFilePath(dir, ppids[i] + ext);
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    else
                    {
                        // Deletion stops at the first missing file; files earlier in the list are
                        // already gone when RecipeDoesNotExit is returned.
                        return AcknowledgeCodeS7.RecipeDoesNotExit;
                    }
                }

                return AcknowledgeCodeS7.Acknowledge;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                // Any I/O failure, including a PPID that resolves outside the recipe directory, is
                // reported as PermissionDenied.
                return AcknowledgeCodeS7.PermissionDenied;
            }
        }

        /// <summary>
        /// Returns the whole recipe body, or null when the file cannot be read or any step throws.
        /// </summary>
        private byte[] LoadRecipeData(string ppid)
        {
            try
            {
                if (ExternalPPManagement)
                {
                    RecipeDataEventArgs args = new RecipeDataEventArgs(ppid);
                    OnLoadRecipeDataEvent(args);
                    return args.PPBODY;
                }

                string ext = Path.GetExtension(EquipmentConfiguration.Instance.RecipeFilter);
                // The body is read in one Read call of the file's full length.
                FileStream fs = File.OpenRead(GetRecipeFilePath(EquipmentConfiguration.Instance.RecipeDirectory, ppid + ext));
                byte[] body = new byte[fs.Length];
                fs.Read(body, 0, (int)fs.Length);
                fs.Dispose();

                return body;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Stores a host-sent body and returns the S7F4 code: the handler's Ack in external mode,
        /// Acknowledge after a local write, FileError on any exception.
        /// </summary>
        private AcknowledgeCodeS7 SaveRecipeData(string ppid, byte[] ppbody)
        {
            try
            {
                if (ExternalPPManagement)
                {
                    RecipeDataAckEventArgs args = new RecipeDataAckEventArgs(ppid, ppbody);
                    OnSaveRecipeDataEvent(args);
                    return args.Ack;
                }

                string ext = Path.GetExtension(EquipmentConfiguration.Instance.RecipeFilter);

                // FileMode.Create overwrites an existing recipe with the same PPID.
                FileStream fs = File.Open(GetRecipeFilePath(EquipmentConfiguration.Instance.RecipeDirectory, ppid + ext), FileMode.Create);
                fs.Write(ppbody, 0, ppbody.Length);
                fs.Flush();
                fs.Close();

                // Download is raised only after a local save; in external mode the save handler
                // alone is told.
                OnProcessRecipeEvent(new ProcessRecipeEventArgs(ppid, ProcessRecipeEventType.Download));
                return AcknowledgeCodeS7.Acknowledge;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                return AcknowledgeCodeS7.FileError;
            }
        }

        /// <summary>
        /// Sends a stored recipe to the host as S7F3 and returns true only when the host
        /// acknowledges it. It returns false when not communicating, the body cannot be loaded, the
        /// send fails, no S7F4 arrives within 10 seconds, or the acknowledge is not Acknowledge.
        /// </summary>
        public bool ProcessProgramSend(string ppid)
        {
            if (!CommunicationStateModel.Instance.IsCommunicating)
            {
                return false;
            }

            try
            {
                byte[] body = LoadRecipeData(ppid);

                if (body == null)
                {
                    return false;
                }

                ProcessProgramSendMessage message = ProcessProgramSendMessage.Create(ppid, body);
                // Resetting before the send keeps an earlier S7F4 signal from satisfying this
                // wait.
                s7f4.Reset();

                Transaction transaction = messageHandler.CreateTransaction(MessageIdentifier.EquipmentProcessProgram, message);
                if (!messageHandler.SendMessage(transaction, 50000))
                {
                    return false;
                }
                if (!s7f4.WaitOne(10000, false))
                {
                    return false;
                }
                if ((transaction.Secondary as ProcessProgramAckMessage).Acknowledge != AcknowledgeCodeS7.Acknowledge)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the host for a recipe with S7F5, waits up to 50 seconds for the S7F6 that
        /// ProcessMessage signals, then stores its body under the same PPID. True means a reply
        /// arrived and storing did not throw; in external mode the handler's Ack is not checked.
        /// </summary>
        public bool ProcessProgramRequest(string ppid)
        {
            if (!CommunicationStateModel.Instance.IsCommunicating)
            {
                return false;
            }

            try
            {
                ProcessProgramRequestMessage message = ProcessProgramRequestMessage.Create(ppid);

                Transaction transaction = messageHandler.CreateTransaction(MessageIdentifier.EquipmentProcessProgram, message);

                s7f6.Reset();
                if (!messageHandler.SendMessage(transaction, 10000))
                {
                    return false;
                }

                if (!s7f6.WaitOne(50000, false))
                {
                    return false;
                }

                // The S7F6 body is a list of PPID and PPBODY, so the body is item 1.
                BinaryItem item = (((transaction.Secondary.Item as ListItem).Items[1]) as BinaryItem);

                if (ExternalPPManagement)
                {
                    RecipeDataAckEventArgs args = new RecipeDataAckEventArgs(ppid, item.Data);
                    OnSaveRecipeDataEvent(args);
                }
                else if (item != null)
                {
                    string ext = Path.GetExtension(EquipmentConfiguration.Instance.RecipeFilter);
                    string fileName = GetRecipeFilePath(EquipmentConfiguration.Instance.RecipeDirectory, ppid + ext);
                    // File.Create overwrites an existing file with the same name.
                    FileStream fs = File.Create(fileName);
                    fs.Write(item.Data, 0, item.Data.Length);
                    fs.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Joins the directory and name into a full path and throws if the result leaves the
        /// directory. For example, dir "C:\R" and name "..\x.rcp" give "C:\x.rcp", which does not
        /// start with "C:\R\", so it throws. The trailing backslash on the root keeps a sibling
        /// such as "C:\R2" from matching. The comparison ignores case.
        /// </summary>
        private static string GetRecipeFilePath(string dir, string name)
        {
            string root = Path.GetFullPath(dir + "\\");
            string full = Path.GetFullPath(dir + "\\" + name);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Recipe path " + name + " is outside the recipe directory");
            }
            return full;
        }

        /// <summary>
        /// Adds recipe names without extension to fileList, searching subfolders when
        /// IncludeSubFolder is set. Names found in a subfolder get the folder path as a prefix,
        /// such as "sub\A".
        /// </summary>
        private void LoadRecipeFileNames(string dir, string prefix, List<string> fileList)
        {
            if (Directory.Exists(dir))
            {
                // The configured filter is passed with ',' and ';' as separators.
                FileInfo[] files = IoTools.GetFiles(dir, EquipmentConfiguration.Instance.RecipeFilter, new char[] { ',', ';' });

                foreach (FileInfo fi in files)
                {
                    if (!fileList.Contains(prefix + fi.Name))
                    {
                        fileList.Add(prefix + Path.GetFileNameWithoutExtension(fi.Name));
                    }
                }

                if (EquipmentConfiguration.Instance.IncludeSubFolder)
                {
                    foreach (DirectoryInfo di in new DirectoryInfo(dir).GetDirectories())
                    {
                        LoadRecipeFileNames(di.FullName + "\\", prefix + di.Name + "\\", fileList);
                    }
                }
            }
            else
            {
                // A missing directory is logged and leaves the caller's list as it was.
                logger.Warning("The recipe directory " + dir + " doesn't exists");
                fileList = new List<string>();
            }
        }

        /// <summary>
        /// Answers an S7F1 inquiry: external mode returns the handler's result, SendsLength by
        /// default; local mode returns AlreadyHasSpace when the PPID already exists in the
        /// directory and Ok otherwise.
        /// </summary>
        private ProcessProgramGrantStatus GetPPGrantStatus(string ppid, int length)
        {
            if (ExternalPPManagement)
            {
                ProcessRecipeEventArgs args = new ProcessRecipeEventArgs(ppid, length, ProcessRecipeEventType.LoadInquire);
                OnProcessRecipeEvent(args);
                return args.LoadInquireResult;
            }

            List<string> fileList = new List<string>();

            LoadRecipeFileNames(EquipmentConfiguration.Instance.RecipeDirectory, "", fileList);

            if (fileList.Contains(ppid))
            {
                return ProcessProgramGrantStatus.AlreadyHasSpace;
            }
            else
            {
                return ProcessProgramGrantStatus.Ok;
            }
        }

        /// <summary>
        /// Get all recipe file name.
        /// </summary>
        public IList<string> GetRecipeNames()
        {
            // In external mode the handler's list is returned as is, empty if no handler adds
            // names.
            if (ExternalPPManagement)
            {
                EPPDEventArgs args = new EPPDEventArgs();
                OnCurrentEPPDRequest(args);
                return args.PPList;
            }
            List<string> ret = new List<string>();
            LoadRecipeFileNames(EquipmentConfiguration.Instance.RecipeDirectory, "", ret);
            return ret;
        }
    }
}
