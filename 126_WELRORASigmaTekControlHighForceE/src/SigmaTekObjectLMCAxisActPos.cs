/*
 * Nested in LMCAxis, this object turns each ActPos update into a call to the axis handler, which
 * receives the unscaled value. ToString shows the value as eight hex digits alongside its decimal
 * form.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaTek.Base;

    public partial class LMCAxis
    {
        public class SigmaTekObjectLMCAxisActPos : SigmaTekObjectDouble
        {
            private readonly ILMCAxisEventHandler lmcAxisEventHandler;

            public SigmaTekObjectLMCAxisActPos(in ILMCAxisEventHandler lmcAxisEventHandler)
            {
                this.lmcAxisEventHandler = lmcAxisEventHandler;
            }

            public override void Update(uint nData)
            {
                base.Update(nData);

                this.lmcAxisEventHandler.HandleEventActualPosition(Value);
            }

            public override string ToString()
            {
                return $"0x{(uint)this.Value:X08} (= {this.Value})";
            }
        }
    }
}
