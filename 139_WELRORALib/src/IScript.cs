/*
 * Declares a contract for running script text, and a class implementing it that keeps the
 * ISimpleTester given to its constructor.
 */
namespace WELRORA.Lib {

		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IScript
    {
			void InvokeScript(string scripttext);
    }

		[System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class ScriptVb : IScript
    {
			private ISimpleTester m_simpleTester;

			public ScriptVb(ISimpleTester simpleTester )
			{
				m_simpleTester = simpleTester;
			}

			public void InvokeScript(string scripttext)
			{
			}
    }
}
