namespace TfsGiggle.Search {
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.CommandBars;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TeamFoundation;
    using Microsoft.TeamFoundation.Common;
    using Microsoft.TeamFoundation.VersionControl.Client;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using TfsGiggle.Core;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.IO;

    using EnvDTE;
    using EnvDTE80;
    using Microsoft.TeamFoundation.Client;
    using System.Security;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell. This package uses
    /// the helper classes defined inside the Managed Package Framework (MPF) to do it:
    /// it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    ///
    /// <para>To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.</para>
    /// </summary>
    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is
    // a package. You can only have one of these per assembly.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the informations needed to show the this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideAutoLoad("{ADFC4E64-0397-11D1-9F4E-00A0C911004F}")]
    [ProvideToolWindow(typeof(TfsGiggleSearchToolWindow))]
    [ProvideToolWindow(typeof(TfsGiggleWorkitemWindow))]
    [ProvideToolWindow(typeof(TfsGiggleChangesetWindow))]
    [Guid(GuidList.guid_TfsGiggleSearchPkgString)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    public sealed class TfsGiggleSearchPackage : Package, IVsShellPropertyEvents {
        private const string SearchToken = "[search]";
        internal const string TeamFoundationServerExtService = "Microsoft.VisualStudio.TeamFoundation.TeamFoundationServerExt";
        uint _EventSinkCookie;
        private string currentMRUComboChoice;
        private DTE2 dte2;
        private static IVsStatusbar StatusBar;
        private IAsyncSearch _search;

        internal static TfsGiggleSearchPackage Instance;

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public TfsGiggleSearchPackage() {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));

            // Sign up to handle UnobservedTaskExceptions
            TaskScheduler.UnobservedTaskException += (sender, e) => {
                // A search that faults without its result ever being read lands here. Aborting the
                // channel and clearing _search means the next search builds a fresh connection
                // instead of reusing a faulted one.
                if (_search != null) {
                    ((IChannel)_search).Abort();
                    _search = null;
                }
                MessageBox.Show(e.Exception.Message, Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Marking the exception observed matters on .NET 4.0, where an unobserved task
                // exception is rethrown at finalization and ends the process, taking Visual Studio
                // down with it.
                e.SetObserved();
            };
            // The static Instance lets other types reach the package once it has been constructed.
            Instance = this;
        }

        public int OnShellPropertyChange(int propid, object var) {
            // when zombied --> command bar visibility = false
            // when not zombied --> command bar visibility = true
            // if zombied
            if (propid == (int)__VSSPROPID.VSSPROPID_Zombie) {
                // The shell leaves the zombie state once it has fully started. Only then can the
                // toolbar be looked up by name and shown.
                if (!(bool)var) {
                    // try to show toolbar on startup, should not normally be seen since toolbar is positioned in middle of main DTE window
                    // time for successful display might need to be tweaked in the future
                    CommandBars commandBars = (CommandBars)this.dte2.CommandBars;
                    CommandBar tfsGiggleSearchCommandBar = commandBars["TfsGiggle Search"];
                    tfsGiggleSearchCommandBar.Visible = true;

                    IVsShell packageManager = this.GetService(typeof(SVsShell)) as IVsShell;
                    if (packageManager != null) {
                        // This unadvises right away, so the toolbar is forced visible only once
                        // per session rather than on every later property change.
                        ErrorHandler.ThrowOnFailure(packageManager.UnadviseShellPropertyChanges(this._EventSinkCookie));
                    }
                    // A zero cookie marks the sink as no longer advised.
                    this._EventSinkCookie = 0;
                }
            }
            return VSConstants.S_OK;
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize() {
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
            try {
                base.Initialize();

                this.dte2 = (DTE2)this.GetService(typeof(DTE));

                // Add our command handlers for menu (commands must exist in the .vsct file)
                OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
                if (null != mcs) {
                    // Command for the MRU combo
                    CommandID speccmdCombo = new CommandID(GuidList.guid_TfsGiggleSearchCmdSet, (int)PkgCmdIDList.cmdidTfsGiggleSearchCombo);
                    OleMenuCommand menuItemCombo = new OleMenuCommand(this.OnMenuMyMRUCombo, speccmdCombo);

                    // Parameters passed by the control itself (the content of the combo box)...
                    // List of arguments separated by a '/' and preceded by a 'A'..'Z' character
                    // (here we don't want them one per line so for easyness we don't put the '/'
                    // at the beginning of the line so there is only one argument).
                    menuItemCombo.ParametersDescription = "$";

                    mcs.AddCommand(menuItemCombo);

                    // Command for the tool windows
                    CommandID commandTeamFoundationServerShowToolWindow = new CommandID(GuidList.guid_TfsGiggleSearchCmdSet, (int)PkgCmdIDList.cmdidTfsGiggleSearchTool);
                    MenuCommand menuTeamFoundationServerItemShowToolWindow = new MenuCommand(ShowToolWindows, commandTeamFoundationServerShowToolWindow);

                    mcs.AddCommand(menuTeamFoundationServerItemShowToolWindow);
                }
                IVsShell shell = GetService(typeof(SVsShell)) as IVsShell;
                if (shell != null) {
                    ErrorHandler.ThrowOnFailure(shell.AdviseShellPropertyChanges(this, out this._EventSinkCookie));
                }
            }
            catch (Exception ex) {
                ActivityLog.LogError("Exception caught in the TfsGiggle package", ex.ToString());
                throw;
            }
        }

        #endregion

        internal static void SetStatusMessage(string message) {
            // The status bar service is fetched once and kept for all later calls.
            if (StatusBar == null) {
                StatusBar = GetGlobalService(typeof(SVsStatusbar)) as IVsStatusbar;
            }
            ErrorHandler.ThrowOnFailure(StatusBar.SetText(message));
        }

        /// <summary>
        /// Execute the full text search on items in TFS
        /// </summary>
        /// <param name="userQuery"></param>
        internal void RunSearchCommand(string userQuery) {
            if (string.IsNullOrWhiteSpace(userQuery)) {
                return;
            }
            try {
                var tfsSearchUri = GetSearchUri();
                //Is the tfs search service available?
                if (string.IsNullOrWhiteSpace(tfsSearchUri)) return;
                var trimmedQuery = userQuery.Trim();
                //Is the user asking for statistics
                if (trimmedQuery.Equals("getstats:")) {
                    GetStatistics(tfsSearchUri);
                    return;
                }
                //Get the search result
                var task = TfsGiggleSearch(tfsSearchUri, trimmedQuery);
                //If there is a valid task, wait until the result is available
                if (task != null) {
                    // The continuation runs on a pool thread once the WCF call finishes. It does
                    // not matter whether the call succeeded, because ShowResults sorts that out
                    // when it reads Result.
                    task.ContinueWith(querytask => {
                        //Show the result in a UI thread
                        Debug.Assert(querytask.IsCompleted);
                        // The tool windows and the status bar must be touched from the UI thread,
                        // so the work is marshalled back there.
                        ThreadHelper.Generic.Invoke(() => {
                            // The untrimmed text the user typed is what appears in the status
                            // message.
                            ShowResults(querytask, userQuery);
                        });
                    });
                }
            }
            catch (Exception ex) {
                ActivityLog.LogError("Exception caught in TfsGiggle", ex.ToString());
                throw;
            }
        }

        internal void ShowFile(string teamProjectCollectionId, string path) {
            var tfs = GetTfs(teamProjectCollectionId);
            if (tfs == null) {
                Trace.TraceInformation("ShowFile:No tfs available");
                return;
            }
            VersionControlServer versionControl = tfs.GetService<VersionControlServer>();
            // Checking existence first gives the user a message instead of an exception from
            // GetItem.
            if (!versionControl.ServerItemExists(path, ItemType.File)) {
                string errorMessage = string.Format("The file '{0}' does not exist in teamprojectcollection:{1} or you do not have access to it", path, teamProjectCollectionId);
                MessageBox.Show(errorMessage, Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            Item item = versionControl.GetItem(path);
            if (item == null) {
                string errorMessage = string.Format("Could not get the file '{0}' in teamprojectcollection:{1} or you do not have access to it", path, teamProjectCollectionId);
                MessageBox.Show(errorMessage, Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The download is copied byte for byte, so the local copy keeps the file's encoding.
            using (Stream download = item.DownloadFile()) {
                // Only the file name is kept. Two server files with the same name in different
                // folders map to one temp path, and the later download replaces the earlier one.
                var tempFileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(path));
                using (Stream file = File.Create(tempFileName)) {
                    download.CopyTo(file);
                }
                // Opening a document has to happen on the UI thread. ShowFile may be called from
                // elsewhere.
                ThreadHelper.Generic.Invoke(() => {
                    OpenFile(tempFileName);
                });
            }
        }

        private static void OpenFile(string path) {
            IVsUIShellOpenDocument openDocument = GetGlobalService(typeof(SVsUIShellOpenDocument)) as IVsUIShellOpenDocument;
            Guid logicalView = Guid.Empty;
            ErrorHandler.ThrowOnFailure(openDocument.OpenDocumentViaProject(path, ref logicalView, out var _, out var hierarchy, out var itemId, out var frame));
            // The caption is set to the temp path, so the editor tab shows where the local copy
            // lives.
            ErrorHandler.ThrowOnFailure(hierarchy.SetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Caption, path));
            if (frame != null) {
                ErrorHandler.ThrowOnFailure(frame.Show());
            }
        }

        internal Task<QueryResultDTO> TfsGiggleSearch(string tfsSearchUri, string userQuery) {
            //Persistant connection
            _search = new Client(tfsSearchUri).Search;
            if (_search == null) {
                MessageBox.Show(Resources.TfsGiggleNotAvailableFromUri, Resources.ToolbarName,
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                Trace.TraceWarning("It would appear that TfsGiggle services are not available for {0}", tfsSearchUri);
                return null;
            }
            //Asynchroneus invocation of the task
            return Task<QueryResultDTO>.Factory.
                FromAsync(_search.BeginQuery, _search.EndQuery, userQuery, null);
        }

        private void GetStatistics(string tfsSearchUri) {
            if (tfsSearchUri == null) return;
            //Persistant connection
            _search = new Client(tfsSearchUri).Search;
            if (_search == null) {
                MessageBox.Show(Resources.TfsGiggleNotAvailableFromUri, Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Trace.TraceWarning("It would appear that TfsGiggle services are not available for {0}", tfsSearchUri);
                return;
            }
            var task = Task<String>.Factory.FromAsync(_search.BeginGetStatistics,
                                                      _search.EndGetStatistics, null);
            // This blocks the calling thread until the statistics arrive. Since the toolbar
            // command runs on the UI thread, Visual Studio is unresponsive for that time.
            Task.WaitAll(new Task[] { task });
            // The statistics go to the Debug output pane, not the status bar.
            DebugWrite(task.Result);
            ((IChannel)_search).Close();
            _search = null;
        }

        internal void ViewArtifact(string teamProjectCollectionId, int itemId, Type artifactType) {
            Trace.TraceInformation("ViewArtifact: teamProjectCollectionId:{0} itemId:{1} artifactType:{2}", teamProjectCollectionId, itemId, artifactType);
            //Used to open a webpage inside VS
            IVsWebBrowsingService browsingService = GetGlobalService(typeof(SVsWebBrowsingService)) as IVsWebBrowsingService;
            if (browsingService == null) {
                return;
            }

            var tfs = GetTfs(teamProjectCollectionId);
            if (tfs == null) {
                Trace.TraceInformation("ViewArtifact:No tfs available");
                return;
            }
            TswaClientHyperlinkService tswaService = tfs.GetService<TswaClientHyperlinkService>();
            if (tswaService == null) {
                Trace.TraceInformation("ViewArtifact:No tswa available");
                return;
            }
            Uri uri;
            //Determine if the user is asking for a changeset or a workitem
            if (artifactType == typeof(TfsGiggleChangeset)) {
                uri = tswaService.GetChangesetDetailsUrl(itemId);
            } else {
                uri = tswaService.GetWorkItemEditorUrl(itemId);
            }
            Trace.TraceInformation("ViewArtifact: Found a uri:{0}", uri);

            // Open the url
            ErrorHandler.ThrowOnFailure(browsingService.Navigate(uri.AbsoluteUri, 0u, out IVsWindowFrame outFrame));
        }

        private TfsTeamProjectCollection GetTfs(string teamProjectCollectionId) {
            try {
                var tfsUrl = GetSearchUri();
                if (string.IsNullOrWhiteSpace(tfsUrl)) {
                    Trace.TraceInformation("GetTfs: No TfsUri available");
                    return null;
                }
                var uri = new Uri(tfsUrl);
                var realUrl = string.Format("{0}://{1}:{2}{3}{4}", uri.Scheme, uri.DnsSafeHost, uri.Port, uri.Segments[0], uri.Segments[1]);
                Trace.TraceInformation("GetTfs: realUrl:{0}", realUrl);
                var tfsConfigurationServer = TfsConfigurationServerFactory.GetConfigurationServer(new Uri(realUrl));
                if (tfsConfigurationServer == null) {
                    Trace.TraceInformation("GetTfs: tfsConfigurationServer is null");
                    return null;
                }
                // Authentication happens before any service is requested, so credential prompts
                // appear at this point.
                tfsConfigurationServer.EnsureAuthenticated();
                var teamProjectCollectionService = tfsConfigurationServer.GetService<Microsoft.TeamFoundation.Framework.Client.ITeamProjectCollectionService>();
                if (teamProjectCollectionService == null) {
                    Trace.TraceInformation("GetTfs: Could not get tpcService");
                    return null;
                }
                // A teamProjectCollectionId that is not a GUID throws a FormatException, which
                // ends in the message box below.
                var tpc = teamProjectCollectionService.GetCollection(new Guid(teamProjectCollectionId));
                return tfsConfigurationServer.GetTeamProjectCollection(tpc.Id);
            }
            catch (Exception ex) {
                // Every failure in this method is shown to the user and turns into a null return.
                // Callers only see null.
                MessageBox.Show("Exception caught in GetTfs:"+ex.ToString(), Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return null;

        }

        private TeamFoundationServerExt GetTFSExt() {
            TeamFoundationServerExt teamFoundationServerExt = this.dte2.GetObject(TeamFoundationServerExtService) as TeamFoundationServerExt;
            if (teamFoundationServerExt == null) {
                return null;
            }
            // Both a domain URI and a project URI are required. With either one missing, the user
            // is told to connect, and no search or file action proceeds.
            if (teamFoundationServerExt.ActiveProjectContext == null || teamFoundationServerExt.ActiveProjectContext.DomainUri == null || teamFoundationServerExt.ActiveProjectContext.ProjectUri == null) {
                MessageBox.Show(Resources.ErrorNotConnected, Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            return teamFoundationServerExt;
        }

        /// <summary>
        /// This function is called when user validate a new entry in the toolbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMenuMyMRUCombo(object sender, EventArgs e) {
            // EventArgs.Empty means the shell supplied no command arguments, and nothing can be
            // done without them.
            if (e == EventArgs.Empty) {
                throw (new ArgumentException(Resources.EventArgsRequired));
            }

            var eventArgs = e as OleMenuCmdEventArgs;
            if (eventArgs != null) {
                object input = eventArgs.InValue;
                IntPtr vOut = eventArgs.OutValue;
                // In the OLE combo protocol, a non-zero OutValue means the shell is asking for the
                // current text, while InValue carries text the user entered. A call is never
                // allowed to be both.
                if (vOut != IntPtr.Zero && input != null) {
                    throw (new ArgumentException(Resources.BothInOutParamsIllegal));
                }
                if (vOut != IntPtr.Zero) {
                    // This returns the last accepted query, which is null before the first search.
                    Marshal.GetNativeVariantForObject(this.currentMRUComboChoice, vOut);
                }
                else if (input != null) {
                    string newChoice = input.ToString();
                    // The search runs only for a non-empty entry. That entry also becomes the
                    // remembered combo text.
                    if (!string.IsNullOrEmpty(newChoice)) {
                        this.currentMRUComboChoice = newChoice;
                        RunSearchCommand(this.currentMRUComboChoice);
                    }
                    else {
                        throw (new ArgumentException(Resources.EmptyStringIllegal));
                    }
                }
                else {
                    throw (new ArgumentException(Resources.BothInOutParamsIllegal));
                }
            }
            else {
                throw (new ArgumentException(Resources.EventArgsRequired));
            }
        }

        private void ShowResults(Task<QueryResultDTO> task, string userQuery) {
            try {
                Debug.Assert(task.IsCompleted);
                // Result throws an AggregateException if the query faulted, so the connection is
                // closed only after a successful reply. The failure path aborts it instead.
                QueryResultDTO result = task.Result;
                //Close the server connection
                if (_search != null) {
                    ((IChannel)_search).Close();
                    _search = null;
                }
                string message;
                // With zero files, the tool windows keep their previous contents, even if the
                // result carries work items or changesets.
                if (result.Files.Length == 0) {
                    Trace.TraceInformation("No results were found");
                    // Ticks are converted to whole milliseconds. For example, 25,000,000 ticks /
                    // 10,000 = 2500 ms.
                    message = string.Format("No result(s) found for the query '{0}'. {1} documents searched in {2} ms", userQuery, result.TotalNumberOfDocumentsInTheIndex, result.GetQueryResultDTOProcessingTimeInTicks / TimeSpan.TicksPerMillisecond);
                }
                else {
                    Trace.TraceInformation("Results were found");
                    message = string.Format("{0} result(s) found for the query '{1}'. {2} documents searched in {3} ms", result.Files.Length, userQuery, result.TotalNumberOfDocumentsInTheIndex, result.GetQueryResultDTOProcessingTimeInTicks / TimeSpan.TicksPerMillisecond);
                    // The windows are shown before they are filled, so each one has been created
                    // and has content ready to receive items.
                    ShowToolWindows(null, null);
                    ShowWorkitems(result);
                    ShowChangesets(result);
                    ShowFilesFound(result);
                }
                //And show it!
                SetStatusMessage(message);
            }
            catch (AggregateException exception) {
                // The handler returns true for every inner exception, so none of them is rethrown
                // from here.
                exception.Handle(HandleBatchExceptions);
            }
            catch (Exception exception) {
                MessageBox.Show("TfsGiggle got an exception:" + exception.ToString(), Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DebugWrite(exception.ToString());
                Trace.TraceError(exception.GetType().ToString(), exception);
            }

        }

        private void ShowWorkitems(QueryResultDTO result) {
            Trace.TraceInformation("ShowWorkitems");
            ToolWindowPane window = GetToolWindow(typeof(TfsGiggleWorkitemWindow));
            if (window == null) {
                return;
            }
            var tfsGiggleControl = window.Content as TfsGiggleWorkitemControl;
            if (tfsGiggleControl == null) {
                return;
            }
            // Clearing first means each search replaces the previous results rather than appending
            // to them.
            tfsGiggleControl.TfsGiggleWorkitems.Clear();
            for (int i = 0; i < result.Workitems.Length; i++) {
                tfsGiggleControl.TfsGiggleWorkitems.Add(result.Workitems[i]);
            }
        }

        private void ShowChangesets(QueryResultDTO result) {
            Trace.TraceInformation("ShowChangsets");
            ToolWindowPane window = GetToolWindow(typeof(TfsGiggleChangesetWindow));
            if (window == null) {
                return;
            }
            var tfsGiggleControl = window.Content as TfsGiggleChangesetControl;
            if (tfsGiggleControl == null) {
                return;
            }
            tfsGiggleControl.TfsGiggleChangesets.Clear();
            for (int i = 0; i < result.Changesets.Length; i++) {
                tfsGiggleControl.TfsGiggleChangesets.Add(result.Changesets[i]);
            }
        }

        private void ShowFilesFound(QueryResultDTO result) {
            Trace.TraceInformation("ShowFilesFound");
            ToolWindowPane window = GetToolWindow(typeof(TfsGiggleSearchToolWindow));
            if (window == null) {
                return;
            }
            var tfsGiggleControl = window.Content as TfsGiggleSearchControl;
            if (tfsGiggleControl == null) {
                return;
            }
            tfsGiggleControl.TfsGiggleFiles.Clear();
            for (int i = 0; i < result.Files.Length; i++) {
                tfsGiggleControl.TfsGiggleFiles.Add(result.Files[i]);
            }
        }

        private bool HandleBatchExceptions(Exception exception) {
            Trace.TraceError("HandleBatchExceptions called");
            if (exception == null) {
                Trace.TraceError("exception is null");
                // Returning true means the exception is always treated as handled.
                return true;
            }
            Trace.TraceError(exception.GetType().ToString(), exception.ToString());

            // TimeoutException is checked before CommunicationException. WCF timeouts are not
            // communication exceptions, so each gets its own message.
            if (exception is TimeoutException) {
                if (_search != null) {
                    ((IChannel)_search).Abort();
                    _search = null;
                }
                MessageBox.Show("TfsGiggle got a timeout exception:" + exception.ToString(), Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DebugWrite(exception.ToString());
            }
            else if (exception is CommunicationException && _search != null) {
                ((IChannel)_search).Abort();
                _search = null;
                MessageBox.Show("TfsGiggle got a communication exception:" + exception.ToString(), Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DebugWrite(exception.ToString());
            }
            else {
                if (_search != null) {
                    ((IChannel)_search).Abort();
                    _search = null;
                }
                MessageBox.Show("TfsGiggle got an exception:" + exception.ToString(), Resources.ToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DebugWrite(exception.ToString());
            }
            return true;
        }

        private string GetSearchUri() {
            TeamFoundationServerExt teamFoundationServerExt = GetTFSExt();
            if (teamFoundationServerExt == null || teamFoundationServerExt.ActiveProjectContext == null) {
                return null;
            }
            // The domain URI of the active project context is used both as the search service
            // address and as the base for locating the configuration server.
            string uri = teamFoundationServerExt.ActiveProjectContext.DomainUri;
            Trace.TraceInformation("SearchPackage:Found tfsProjectCollectionUri:'{0}'", uri);
            return uri;
        }

        /// <summary>
        /// Show all toolwindows at once
        /// </summary>
        private void ShowToolWindows(object sender, EventArgs e) {
            // This also serves as the handler for cmdidTfsGiggleSearchTool, which is why it has the
            // event-handler signature even though ShowResults calls it with nulls.
            Trace.TraceInformation("ShowToolWindows");
            //Workitem window
            ToolWindowPane window = GetToolWindow(typeof(TfsGiggleWorkitemWindow));
            if (window != null) {
                Trace.TraceInformation("ShowToolWindows workitem window found");
                IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
                if (windowFrame != null) {
                    Trace.TraceInformation("ShowToolWindows workitem frame found");
                    ErrorHandler.ThrowOnFailure(windowFrame.Show());
                }
            }
            //Changeset window
            window = GetToolWindow(typeof(TfsGiggleChangesetWindow));
            if (window != null) {
                Trace.TraceInformation("ShowToolWindows changeset window found");
                IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
                if (windowFrame != null) {
                    Trace.TraceInformation("ShowToolWindows workitem frame found");
                    ErrorHandler.ThrowOnFailure(windowFrame.Show());
                }
            }
            //Filesearch window
            window = GetToolWindow(typeof(TfsGiggleSearchToolWindow));
            if (window != null) {
                Trace.TraceInformation("ShowToolWindows window found");
                IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
                if (windowFrame != null) {
                    Trace.TraceInformation("ShowToolWindows frame found");
                    ErrorHandler.ThrowOnFailure(windowFrame.Show());
                }
            }
        }

        /// <summary>
        /// Helper, from http://msdn.microsoft.com/en-US/library/bb166441.aspx
        /// </summary>
        private ToolWindowPane GetToolWindow(Type windowType) {
            // Get the instance number 0 of this tool window. This window is single instance so this instance
            // is actually the only one.
            // The last flag is set to true so that if the tool window does not exists it will be created.
            ToolWindowPane window = this.FindToolWindow(windowType, 0, true);
            if ((null == window) || (null == window.Frame)) {
                Trace.TraceError("GetToolWindow ToolWindow not found");
                // Failing to create a window throws instead of returning null, so the exception
                // reaches whoever asked for the window.
                throw new NotSupportedException(Resources.CanNotCreateWindow);
            }
            return window;
        }

        private static void DebugWrite(string message) {
            var pane = GetGlobalService(typeof(SVsOutputWindow)) as IVsOutputWindow;
            Guid tmpGuid = VSConstants.GUID_OutWindowDebugPane;
            // If the Debug pane does not exist yet, outputWindowPane is null and the message is
            // dropped.
            pane.GetPane(ref tmpGuid, out var outputWindowPane);
            if (outputWindowPane != null) {
                outputWindowPane.Activate();
                outputWindowPane.OutputString(message);
            }
        }
    }
}
