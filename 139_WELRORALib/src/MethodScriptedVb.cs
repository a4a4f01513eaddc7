using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// A method whose test is a VB script, run on the tester through ScriptVb.
    /// </summary>
    [ComVisible(false)]
    public class MethodScriptedVb : BaseMethod
    {
        public string Script { get; set; }

        public MethodScriptedVb() : this(null) { }

        public MethodScriptedVb(string name) : base(name) { }

        public override bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit measurementUnit, BaseMeasurement m)
        {
            base.Exec(simpleTester, measurementUnit, m);
            IScript script = new ScriptVb(simpleTester);
            script.InvokeScript(Script);
            return true;
        }
    }
}
