using System;
using System.Reflection;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Gem.Behavior.Events;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Talranix.SecsLib.ProcessingManagement;
using Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob;
using Xunit;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    public class ProcessingManagementTests
    {
        [Fact]
        public void A_process_job_that_is_processing_is_the_active_job()
        {
            var service = new ProcessingManagementService(EventStyle.E30, 1);
            // Jobs are made from host messages; this is the constructor those use for a recipe and
            // its material. The job registers itself with the object service.
            var job = (ProcessJobObject)Activator.CreateInstance(typeof(ProcessJobObject), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { "PJ-1", "RECIPE", new MaterialObject[0] }, null);
            try
            {
                Assert.True(service.StateTransition(ProcessJobState.SettingUp, job));
                Assert.True(service.StateTransition(ProcessJobState.Processing, job));

                Assert.Same(job, new ProcessJobQueue().ActiveJob);
            }
            finally
            {
                OssObjectService.Instance.Remove(job);
                service.Dispose();
                // Its writer thread is a foreground thread.
                LogManager.GetInstance().Dispose();
            }
        }
    }
}
