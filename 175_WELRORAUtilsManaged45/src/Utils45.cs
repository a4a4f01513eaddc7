using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Globalization;
using WELRORA.UtilsManaged;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// All log lines go to Trace, and most are prefixed with Timestamp, which shows the time and
    /// the managed thread id.
    /// </summary>
    public static class Utils45
    {
        /// <summary>
        /// TryCatchFinallyActionWrapperWithParameter with logging enabled and the action not being a background task.
        /// </summary>
        /// <param name="action">Task to execute</param>
        /// <param name="parameter">Task parameter</param>
        /// <param name="callername"> Do not specify this optional parameter. The .NET runtime passes in the function name.</param>
        /// <returns>TryCatchFinallyActionWrapperWithParameter wrapped action</returns>
        public static Action<object> TryCatchFinallyActionWrapperWithParameter(Action<object> action, object parameter, [CallerMemberName] string callername = null)
        {
            // callername is passed on explicitly so the log names the member that called this
            // overload, not this method.
            return TryCatchFinallyActionWrapperWithParameter(action, parameter, true, callername, false);
        }

		/// <summary>
		/// TryCatchFinallyActionWrapperWithParameter. Handy for deferred execution of an action (eg. thread start; task creation). Otherwise exceptions are unhandled.
		/// Same functionality as TryCatchFinallyActionWrapper, except it takes a parameter that will be passed along to the action. Note that the Action must be Action<T> generic type with T matching the type of action parameter.    
		/// </summary>
		/// <param name="action">Task to execute</param>
		/// <param name="parameter">Task parameter</param>
		/// <param name="logging">If true, the wrapper logs entering the wrapper, calling the wrapper, and exiting the wrapper</param>
		/// <param name="callername"> Do not specify this optional parameter. The .NET runtime passes in the function name.</param>
		/// <param name="istask">Is the action already a background task?</param>
		/// <returns>TryCatchFinallyActionWrapperWithParameter wrapped action</returns>
        public static Action<object> TryCatchFinallyActionWrapperWithParameter(Action<object> action, object parameter, bool logging = true, [CallerMemberName] string callername = null, bool istask = false)
        {
            // The returned delegate ignores its own argument x, and the action always receives the
            // parameter captured here.
            return
                (x) =>
                {
                    // When istask is true, logging goes through LogStartBackgroundTask, which also
                    // names the current thread if it has no name yet.
                    if (logging)
                    {
                        if (istask) LogStartBackgroundTask(callername, "TryCatchFinallyActionWrapperWithParameter");
                        else
                        {
                            Trace.WriteLine(Timestamp + " Performing action " + callername);
                        }
                    }
                    try
                    {
                        action(parameter);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(Timestamp + " Error while performing action " + callername);

                        // The exception is handed to Utils.HandleException and not rethrown, so a
                        // thread or task running this delegate never faults because of the action.
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        // This runs in finally, so the end line is written whether or not the
                        // action threw.
                        if (logging)
                        {
                            if (istask) LogEndBackgroundTask(callername, "TryCatchFinallyActionWrapperWithParameter");
                            else
                            {
                                Trace.WriteLine(Timestamp + " Performed action " + callername);
                            }
                        }
                    }
                };
        }


		/// <summary>
		/// TryCatchFinallyActionWrapper. Handy for deferred execution of an action (eg. thread start; task creation). Otherwise exceptions are unhandled.
		/// </summary>
		/// <param name="action">Task to execute</param>
		/// <param name="callername"> Do not specify this optional parameter. The .NET runtime passes in the function name.</param>
		/// <param name="istask">Is the action already a background task?</param>
		/// <returns>TryCatchFinallyActionWrapper wrapped action</returns>       
        public static Action TryCatchFinallyActionWrapper(Action action, [CallerMemberName] string callername = null, bool istask = false)
        {
            // callername is forwarded so the log names the caller of this overload. Logging is
            // always on in this overload.
            return TryCatchFinallyActionWrapper(action, true, callername, istask);
        }

        public static Task TryCatchFinallyActionWrapperAsync(Func<Task> action, [CallerMemberName] string callername = null, bool isTask = false)
        {
            // callername is forwarded so the log names the caller of this overload. Logging is
            // always on in this overload.
            return TryCatchFinallyActionWrapperAsync(action, true, callername, isTask);
        }

		/// <summary>
		/// TryCatchFinallyActionWrapper. Handy for deferred execution of an action (eg. thread start; task creation). Otherwise exceptions are unhandled.
		/// </summary>
		/// <param name="action">Task to execute</param>
		/// <param name="logging">If true, the wrapper logs entering the wrapper, calling the wrapper, and exiting the wrapper</param>
		/// <param name="callername"> Do not specify this optional parameter. The .NET runtime passes in the function name.</param>
		/// <param name="istask">Is the action already a background task?</param>       
		/// <returns></returns>
        public static Action TryCatchFinallyActionWrapper(Action action, bool logging = true, [CallerMemberName] string callername = null, bool istask = false)
        {
            return
                () =>
                {
                    if (logging)
                    {
                        if (istask) LogStartBackgroundTask(callername, "TryCatchFinallyActionWrapper");
                        else
                        {
                            Trace.WriteLine(Timestamp + " Performing " + callername);
                        }
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e) 
                    {
                        // Unlike the parameter overload, no "Error while" line is written before
                        // handling.
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        if (logging)
                        {
                            if (istask) LogEndBackgroundTask(callername, "TryCatchFinallyActionWrapper");
                            else
                            {
                                Trace.WriteLine(Timestamp + " Performed " + callername);
                            }
                        }
                    }
                };
        }

		/// <summary>
		/// TryCatchFinallyActionWrapperAsync. Convenient for deferred execution of an action (eg. thread start; task creation). Otherwise exceptions are unhandled.
		/// </summary>
		/// <param name="logging">If true, the wrapper logs entering the wrapper, calling the wrapper, and exiting the wrapper</param>
		/// <param name="callername"> Do not specify this optional parameter. The .NET runtime passes in the function name.</param>
		/// <param name="istask">Is the action already a background task?</param>   
		/// <returns></returns>
        public static async Task TryCatchFinallyActionWrapperAsync(Func<Task> action, bool logging = true, [CallerMemberName] string callername = null, bool istask = false)
        {
                    // CallerMemberName is filled in where this method is called, which is when the
                    // wrapped work starts.
                    if (logging)
                    {
                        if (istask) LogStartBackgroundTask(callername, "TryCatchFinallyActionWrapperAsync");
                        else
                        {
                            Trace.WriteLine(Timestamp + " Performing " + callername);
                        }
                    }
                    try
                    {
                        // Calling action() inside the try also catches exceptions it throws before
                        // returning a task. Because of ConfigureAwait(false), the catch and
                        // finally blocks may run on a thread-pool thread rather than on the
                        // caller's context.
                        await action().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // The exception is swallowed, so the returned Task completes successfully
                        // even when the action failed, and awaiting it never rethrows.
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        if (logging)
                        {
                            if (istask) LogEndBackgroundTask(callername, "TryCatchFinallyActionWrapperAsync");
                            else
                            {
                                Trace.WriteLine(Timestamp + " Performed " + callername);
                            }
                        }
                    }
                }

        /// <summary>
        /// Ensures that the view's selection is valid, or set the selection to null if none of the items pass the current filter.
        /// </summary>
        /// <param name="collectionView">ICollectionView to ensure the validity of</param>
        public static void EnsureValidSelection(ICollectionView collectionView)
        {
            // A null view is ignored.
            if (collectionView == null)
                return;

            // Reset the CollectionView selection if the selection is no longer valid

            // move to the first item of the view
            if (collectionView.IsCurrentBeforeFirst) // that means that there's no valid selection
            {
                // Before-first arises, for example, after moving back from the first item.
                // Stepping forward lands on the first visible item again.
                collectionView.MoveCurrentToNext(); // as soon as there's an item that passed the filter, the current is set to it; otherwise stays at BeforeFirst
            }

            // move to the last item of the view
            if (collectionView.IsCurrentAfterLast) // that means that there's no valid selection
            {
                // This check runs after the before-first case, so it also pulls back a position
                // that the step above left past the end. After-last arises, for example, after
                // moving forward from the last item.
                collectionView.MoveCurrentToPrevious(); // as soon as there's an item that passed the filter, the current is set to it; otherwise stays at AfterLast
            }
        }

        /// <summary>
        /// Ensures that the view's selection is valid, or set the selection to null if none of the items pass the current filter.
        /// </summary>
        /// <param name="sourcecollection">Source collection to get the CollectionViewSource from</param>
        public static void EnsureValidSelection(Object sourcecollection)
        {
            if (sourcecollection == null)
                return;

            // The default view is shared by the controls bound to this collection, so moving its
            // current item changes their selection too.
            EnsureValidSelection(CollectionViewSource.GetDefaultView(sourcecollection));
        }

        /// <summary>
        /// Show only items that are validated by the filter.
        /// </summary>
        /// <param name="sourcecollection">Source collection whose default view is filtered</param>
        /// <param name="filter">Filter predicate that should return true for items to show. False for items to hide</param>
        public static void FilterSourceCollection(Object sourcecollection, Predicate<Object> filter)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(sourcecollection);
            if (collectionView != null)
            {
                // This replaces any earlier filter on the shared default view and affects every
                // control bound to the collection.
                collectionView.Filter = filter;

                // Refresh runs the predicate again over every item.
                collectionView.Refresh();
            }
        }

        /// <summary>
        /// Remove filter from ICollectionView's source collection.
        /// </summary>
        /// <param name="sourcecollection">Source collection whose default view filter is removed</param>
        public static void ClearFilterForSourceCollection(Object sourcecollection)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(sourcecollection);
            if (collectionView != null)
            {
                // A null filter shows every item.
                collectionView.Filter = null;

                collectionView.Refresh();
            }
        }

        /// <summary>
        /// Selects the first item in view
        /// </summary>
        /// <param name="collectionView"></param>
        /// <returns>selected item</returns>
        public static Object SelectFirst(ICollectionView collectionView)
        {
            if (collectionView == null)
                return null;

            // After this, EnsureValidSelection runs, so an empty or fully filtered view returns a
            // null CurrentItem.
            collectionView.MoveCurrentToFirst();
            Utils45.EnsureValidSelection(collectionView);
            return collectionView.CurrentItem;
        }

        /// <summary>
        /// Selects the first item in view
        /// </summary>
        /// <param name="sourcecollection">Source collection to get the CollectionViewSource from</param>
        /// <returns>selected item</returns>
        public static Object SelectFirst(Object sourcecollection)
        {
            if (sourcecollection == null)
                return null;

            return SelectFirst(CollectionViewSource.GetDefaultView(sourcecollection));
        }


        /// <summary>
        /// Selects the last item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectLast(ICollectionView collectionView)
        {
            if (collectionView == null)
                return null;

            collectionView.MoveCurrentToLast();
            Utils45.EnsureValidSelection(collectionView);
            return collectionView.CurrentItem;
        }

        /// <summary>
        /// Selects the last item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectLast(Object sourcecollection)
        {
            if (sourcecollection == null)
                return null;

            return SelectLast(CollectionViewSource.GetDefaultView(sourcecollection));
        }


        /// <summary>
        /// Selects the previous item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectPrevious(ICollectionView collectionView)
        {
            if (collectionView == null)
                return null;

            // With items A, B, C and A current, the move goes to before-first,
            // EnsureValidSelection steps forward, and A is returned again. Navigation stops at the
            // ends and does not wrap.
            collectionView.MoveCurrentToPrevious();
            Utils45.EnsureValidSelection(collectionView);
            return collectionView.CurrentItem;
        }

        /// <summary>
        /// Selects the previous item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectPrevious(Object sourcecollection)
        {
            if (sourcecollection == null)
                return null;

            return SelectPrevious(CollectionViewSource.GetDefaultView(sourcecollection));
        }

        /// <summary>
        /// Selects the next item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectNext(ICollectionView collectionView)
        {
            if (collectionView == null)
                return null;

            // Likewise, from C the move goes to after-last and EnsureValidSelection pulls it back
            // to C.
            collectionView.MoveCurrentToNext();
            Utils45.EnsureValidSelection(collectionView);
            return collectionView.CurrentItem;
        }

        /// <summary>
        /// Selects the next item in view 
        /// </summary>
        /// <returns>selected item</returns>
        public static Object SelectNext(Object sourcecollection)
        {
            if (sourcecollection == null)
                return null;

            return SelectNext(CollectionViewSource.GetDefaultView(sourcecollection));
        }

        /// <summary>
        /// Saves composite image from two images that has the same resolution and size. Previous files are deleted.
        /// </summary>
        /// <param name="baseImagePath">Path or URI of the image to underlay</param>
        /// <param name="overlayImagePath">Path or URI of the image to overlay</param>
        /// <param name="finalImagePath">Path or URI of the target image where the composite bitmap will be saved</param>
        /// <param name="pixelsize">optional pixelsize to include</param>
        public static void SaveCompositeImage(string baseImagePath, string overlayImagePath, string finalImagePath, double? pixelsize)
        {
            // The old file is deleted before loading, so a failed save leaves no older image at
            // this path.
            if (File.Exists(finalImagePath))
                File.Delete(finalImagePath);

            // Load both bitmaps
            var bmp1 = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(baseImagePath);
            // Image.FromFile keeps the file open until the bitmap is disposed, which is why the
            // overlay file is deleted only after bmp2.Dispose.
            var bmp2 = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(overlayImagePath);

            // Need to make sure image two resolution is same as image one
            bmp2.SetResolution(bmp1.HorizontalResolution, bmp1.VerticalResolution);

            // Create a new Bitmap that matches the extent of image one resolution
            var composite = new System.Drawing.Bitmap(bmp1.Width, bmp1.Height, PixelFormat.Format32bppArgb);
            // DrawImage(image, x, y) scales by the image's resolution relative to the target's.
            // Giving all three bitmaps bmp1's resolution makes both images draw pixel for pixel.
            // The composite has bmp1's size, so any part of the overlay beyond that size is cut
            // off.
            composite.SetResolution(bmp1.HorizontalResolution, bmp1.VerticalResolution);

            // Draw both images
            using (var graph = System.Drawing.Graphics.FromImage(composite))
            {
            // SourceOver blends the overlay's alpha onto the base instead of overwriting it, so
            // transparent overlay pixels let the base show through.
            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
            graph.DrawImage(bmp1, 0, 0);
            // The overlay is drawn second, so it sits on top.
            graph.DrawImage(bmp2, 0, 0);
            }

            // Write the composite image back
            if (pixelsize == null)
                composite.Save(finalImagePath, ImageFormat.Png);
            else
            {
                var dict = new Dictionary<string, string>();
                // Invariant culture keeps the decimal point: 0.25 is stored as "0.25", never as
                // "0,25".
                dict.Add("WELRORA-PixelSize", pixelsize.Value.ToString(CultureInfo.InvariantCulture));
                UtilsBitmaps.SaveBitmapWithMetadata(composite, finalImagePath, dict);
            }

            // These lines are reached only if everything above succeeded. If an exception is
            // thrown earlier, the overlay file is not deleted.
            bmp1.Dispose();
            bmp2.Dispose();
            composite.Dispose();

            //Delete the overlay file
            if (File.Exists(overlayImagePath))
                File.Delete(overlayImagePath);
        }


		/// <summary>
		/// Logs the start of a background task from the function in which the method is called.  The thread is named with the parameter passed, if provided
		/// <example>
		///  	For example:
		/// 	Utils.LogStartBackgroundTask("Update Square Colors"); or
		/// 	Action action = () =>
		///		  {
		///							Utils45.LogStartBackgroundTask("Update Square Colors");
		/// </example>
		/// </summary>
		/// <param name="functionBackgroundTask"></param>
		/// <param name="functionName"></param>
        public static void LogStartBackgroundTask(string functionBackgroundTask = null, [CallerMemberName] string functionName = "")
        {
            // A thread's Name can be set only once, so an already named thread keeps its name. A
            // pool thread named here keeps that name for any later work it runs.
            if (functionBackgroundTask != null &&  Thread.CurrentThread.Name == null)
                Thread.CurrentThread.Name = functionBackgroundTask;

            string str;
            if (functionBackgroundTask != null)
                str = string.Format(" Background task '{0}' started from {1}", functionBackgroundTask, functionName);
            else
                str = string.Format(" Background task started from {0}",functionName);
            Trace.WriteLine(Timestamp + str);
        }


		/// <summary>
		/// Logs the end of a background task from the function in which the method is called.  The argument passed (if provided) should be the same used with LogStartBackgroundTask
		/// <example>
		/// For example:
		 /// <code> Utils.LogStartBackgroundTask; </code> or
		/// Action action = () =>
		///		  {
		///				Utils45.LogEndBackgroundTask("Update Square Colors"); 
		/// </example>
		/// </summary>
		/// <param name="functionBackgroundTask"></param>
		/// <param name="functionName"></param>
        public static void LogEndBackgroundTask(string functionBackgroundTask = null, [CallerMemberName] string functionName = "")
        {
            string str;
            if (functionBackgroundTask != null)
                str = string.Format(" Background task '{0}' ended from {1}", functionBackgroundTask, functionName);
            else
                str = string.Format(" Background task ended from {0}", functionName);
            Trace.WriteLine(Timestamp + str);
        }


		/// <summary>
		/// Logs the start of a background task from the function in which the method is called. The class type passed must be the class where the task was started.  The thread is named with the parameter passed, if provided
		/// <example>
		///  	For example:
		/// 	Utils.LogStartBackgroundTask(this, "Update Square Colors"); or
		/// 	Action action = () =>
		///		  {
		///							Utils45.LogStartBackgroundTask(this,"Update Square Colors");
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionBackgroundTask"></param>
		/// <param name="functionName"></param>
        public static void LogStartBackgroundTask(Object classType, string functionBackgroundTask = null, [CallerMemberName] string functionName = "")
        {
            // GetType returns the runtime type, so a derived class logs its own name. A null
            // classType throws.
            LogStartBackgroundTask(classType.GetType(), functionBackgroundTask, functionName);
        }


		/// <summary>
		/// Logs the start of a background task from the function in which the method is called. The class type passed must be the class where the task was started.  The thread is named with the parameter passed, if provided
		/// <example>
		///  	For example:
		/// 	Utils.LogStartBackgroundTask(typeof(this), "Update Square Colors"); or
		/// 	Action action = () =>
		///		  {
		///							Utils45.LogStartBackgroundTask(typeof(this),"Update Square Colors");
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionBackgroundTask"></param>
		/// <param name="functionName"></param>
        public static void LogStartBackgroundTask(Type classType, string functionBackgroundTask = null, [CallerMemberName] string functionName = "")
        {
            // For example, type MainViewModel and member Load log "... started from
            // MainViewModel.Load".
            LogStartBackgroundTask(functionBackgroundTask, String.Format("{0}.{1}", classType.Name, functionName));
        }

        /// <summary>
        /// Returns the name of the member that calls it, filled in by the compiler.
        /// </summary>
        public static String GetNameOfCallingFunction([CallerMemberName] string name = "")
        {
            return name;
        }

		public static void OperatorLogSend(object classType, [CallerMemberName] string name = "")
        {
            // For example: " < Operator.MainViewModel.Save".
            Trace.WriteLine(Timestamp + " < Operator." + String.Format("{0}.{1}",classType.GetType().Name, name));
        }

        public static void LogCategoryNameAndMessage(string category, string message)
        {
            Trace.WriteLine(Timestamp + " " + category + "." + message);
        }


		/// <summary>
		/// Logs the function call in which the method is called.  
		/// DO NOT use inside a class, where LogFunctionCall(object classType, [CallerMemberName] string functionName = "") should be used
		/// The LogFunctionCall in the class produces the name of the class, a period, and the function name.
		/// LogFunctionCallSmart does not prepend the class type
		/// <example>
		/// For example:
		///<code> Utils45.LogFunctionCall(); </code>
		/// or
		///<code> Utils45.LogFunctionCall("parmName", typeof(this)); </code>
		/// or
		///<code> Utils45.LogFunctionCall("parmName"); </code>
		///  </example>
		/// </summary>
		/// <param name="functionName"></param>
        public static void LogFunctionCallSmart([CallerMemberName] string functionName = "" )
        {
            // No timestamp and no class name are written.
            Trace.WriteLine(functionName + "()");
        }

		/// <summary>
		/// Logs the function call in which the method is called, appended to the type of the passed class
		/// <example>
		///  	For example:
		/// 	Utils.LogFunctionCall(this); 
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionName"></param>
        public static void LogFunctionCall(Object classType, [CallerMemberName] string functionName = "")
        {
            Trace.WriteLine(GetFunctionCallDescription(classType,functionName));
        }


		/// <summary>
		/// Logs the function call in which the method is called, appended to the type namd
		/// <example>
		///  	For example:
		/// 	Utils.LogFunctionCall("parm1, parm2", this); 
		/// </example>
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="type"></param>
		/// <param name="functionName"></param>
        public static void LogFunctionCall(string parameters, Type type, [CallerMemberName] string functionName = "")
        {
            Trace.WriteLine(type.Name +"."+ functionName + "(" + parameters + ")");
        }


		/// <summary>
		/// Logs the function call in which the method is called, followed by the parameter list
		/// <example>
		///  	For example:
		/// 	Utils.LogFunctionCall("parm1, parm2"); 
		/// </example>
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="functionName"></param>
        public static void LogFunctionCall(string parameters, [CallerMemberName] string functionName = "")
        {
            Trace.WriteLine(functionName + "(" + parameters + ")");
        }


		/// <summary>
		/// Retrieve the string that could be printed out with a time stamp
		/// <example>
		///  	For example:
		/// 	Utils.GetFunctionCallDescription(this); 
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionName"></param>
		/// <returns>The calling function in 'functionCallName' and the classType instance type in 'type'.</returns>
		public static String GetFunctionCallDescription(Object classType, [CallerMemberName] string functionName = "")
        {
            // For example: "14:03:07:042    9 MainViewModel.Load".
            return Timestamp + " " + classType.GetType().Name + "." + functionName;
        }

		/// <summary>
		/// Logs the function without time stamp, and appended to the type from passed object of the form
		/// <example>
		///  	For example:
		/// 	Utils.LogFunctionCallWithoutTimeStamp(this); 
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionName"></param>
        public static void LogFunctionCallWithoutTimeStamp(Object classType, [CallerMemberName] string functionName = "")
        {
            Trace.WriteLine(classType.GetType().Name + "." + functionName);
        }

		/// <summary>
		/// Retreive the string that would be printed out without a time stamp, and appended to the type from passed object of the form
		/// <example>
		///  	For example:
		/// 	Utils.GetFunctionCallDescriptionWithoutTimeStamp(this); 
		/// </example>
		/// </summary>
		/// <param name="classType"></param>
		/// <param name="functionName"></param>
		/// <returns>The calling function in 'functionCallName' and the classType instance type in 'type'.</returns>
		public static String  GetFunctionCallDescriptionWithoutTimeStamp(Object classType, [CallerMemberName] string functionName = "")
        {
           return  classType.GetType().Name + "." + functionName;
        }


        static string Timestamp
        {
            get {
                // "HH:mm:ss:fff" gives 12 characters, more than the width of 8, so the time is
                // never padded. The thread id is right-aligned to 4 characters, so 14:03:07.042 on
                // thread 9 gives "14:03:07:042    9". Note the colon before the milliseconds.
                return String.Format(CultureInfo.InvariantCulture, "{0,8} {1,4}", DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture),
                    Thread.CurrentThread.ManagedThreadId);
            }
        }

        //http://stackoverflow.com/questions/2634767/is-there-an-extension-method-that-allows-quick-checking-of-whether-anyone-has-su
        public static int GetNumberOfSubsribers<TEventArgs>(EventHandler<TEventArgs> eventhandler)
        {
            var del = eventhandler;
            if (del == null)
                return 0;

            // There is one entry per subscription, so a handler added twice counts twice.
            var invocationList = del.GetInvocationList();
            return invocationList.Length;
        }

        public static object GetPropertyValue(object obj, string propertyname)
        {
            if (String.IsNullOrEmpty(propertyname))
                return null;

            // The name is a dotted path: "Owner.Address.City" reads Owner, then Address, then
            // City.
            string[] tokens = propertyname.Split('.');
            foreach (string token in tokens)
            {
                // A null value, an empty segment or an unknown property ends the walk, and the
                // last object reached is returned. "Owner.Missing" yields the Owner object, and
                // "Owner.Address.City" with a null Address yields null.
                if (obj == null || String.IsNullOrEmpty(token)) break;
                // GetProperty(string) finds public properties only.
                System.Reflection.PropertyInfo propInfo = obj.GetType().GetProperty(token);
                if (propInfo == null) break;
                obj = propInfo.GetValue(obj,null);
            }
            return obj;
        }

        /// <summary>
        /// Closes the window with its title
        /// </summary>
        public static void CloseWindow(string title)
        {
            // Only direct children of this process's main window in the automation tree are
            // searched.
            var root = AutomationElement.FromHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
            var children = root.FindAll(TreeScope.Children, Condition.TrueCondition);
            foreach (AutomationElement elm in children)
            {
                // The title must match exactly, including case. Every child with that title is
                // closed, not just the first.
                if (elm.Current.Name == title)
                {
                    object o;
                    if (elm.TryGetCurrentPattern(WindowPattern.Pattern, out o))
                    {
                        var wndPattern = (WindowPattern)o;
                        // Windows that are busy or blocked, for example by a modal dialog, are
                        // skipped rather than forced closed.
                        if (wndPattern.Current.WindowInteractionState == WindowInteractionState.ReadyForUserInteraction)
                        {
                            wndPattern.Close();
                        }
                    }
                }
            }

        }


        public  static class DynamicProperties
        {

            public  static void AddProperty(System.Dynamic.ExpandoObject expando, string propertyName, object propertyValue)
            {
                // ExpandoObject supports IDictionary so we can extend it like this
                var expandoDict = expando as IDictionary<string, object>;
                // ExpandoObject implements IDictionary<string, object>, so this branch always runs
                // for a non-null expando. A null expando is ignored.
                if (expandoDict != null)
                {
                    // An existing name is overwritten instead of throwing on Add.
                    if (expandoDict.ContainsKey(propertyName))
                        expandoDict[propertyName] = propertyValue;
                    else
                        expandoDict.Add(propertyName, propertyValue);
                }
            }

            public static string FieldColumnNamePreset = "Field_";

        }

    }
}
