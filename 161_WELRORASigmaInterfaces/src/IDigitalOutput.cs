/*
 * A digital output pin that can be written; Inverted can only be set.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IDigitalOutput : IOPin
    {
        bool Inverted { set; }  
        void Write(bool value);
    }
}
