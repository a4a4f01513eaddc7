/*
 * Builds a container with Stage as a single instance behind IStage and StagePanel as a single
 * instance class, both with interceptors. It then checks resolution, call logging and exception
 * handling. TestLog.Start sends log output to a temp file that the test reads back; TestLog.Off
 * makes the loggers write nothing.
 */
using System;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainExceptionHandler.Helper;
using Xunit;

namespace WELRORA.NuGet.Infrastructure.Tests
{
    public interface IStage
    {
        int Position { get; }

        void Move(int position);

        /// <summary>
        /// This marker lets Home's exception pass the handling interceptor and reach the caller.
        /// </summary>
        [SkipExceptionHandlingInterception]
        void Home();
    }

    public class Stage : IStage
    {
        public int Position { get; private set; }

        public void Move(int position)
        {
            if (position < 0) throw new InvalidOperationException("axis blocked");
            Position = position;
        }

        public void Home() => throw new InvalidOperationException("no reference switch");
    }

    public class StagePanel
    {
        public StagePanel(IStage stage) => Stage = stage;

        public IStage Stage { get; }

        /// <summary>
        /// Virtual so the class interceptor can intercept Show; a class proxy only reaches virtual
        /// members.
        /// </summary>
        public virtual int Show() => Stage.Position;
    }

    public class GenericContainerBuilderTests
    {
        private static GenericContainerBuilder Module()
        {
            var container = new GenericContainerBuilder()
                .RegisterEnabledInterfaceInterceptorForSingleInstanceService<Stage, IStage>()
                .RegisterEnabledClassInterceptorForSingleInstanceClass<StagePanel>();
            container.Build();
            return container;
        }

        [Fact]
        public void Resolves_the_module_services_and_keeps_single_instances_single()
        {
            TestLog.Off();
            var container = Module();

            var panel = container.Resolve<StagePanel>();

            // Resolving twice gives the same panel, and its injected stage is the instance that
            // IStage resolves to.
            Assert.Same(panel, container.Resolve<StagePanel>());
            Assert.Same(container.Resolve<IStage>(), panel.Stage);
        }

        [Fact]
        public void Interceptors_log_calls_and_hand_exceptions_to_the_main_exception_handler()
        {
            var path = TestLog.Start();
            var container = Module();
            var stage = container.Resolve<IStage>();

            stage.Move(5);
            // The exception from -1 is handed to the handler and not rethrown, so the test goes on
            // and Position stays 5.
            stage.Move(-1);
            container.Resolve<StagePanel>().Show();

            var text = TestLog.Read(path);
            Assert.Equal(5, stage.Position);
            Assert.Contains("Stage.Move called", text);
            Assert.Contains("StagePanel.Show called", text);
            Assert.Contains("System.InvalidOperationException: axis blocked", text);
        }

        [Fact]
        public void Exceptions_of_methods_marked_to_skip_exception_handling_reach_the_caller()
        {
            TestLog.Off();
            var stage = Module().Resolve<IStage>();

            var ex = Assert.Throws<InvalidOperationException>(() => stage.Home());
            Assert.Equal("no reference switch", ex.Message);
        }
    }
}
