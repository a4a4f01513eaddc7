/*
 * Stores and retrieves front-end data as a byte array.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IImageStoreForFrontEndData
    {
        byte[] RetrieveFrontEndData();
        void StoreFrontEndData(byte[] bytes);
    }
}
