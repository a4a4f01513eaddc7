/*
 * Shape of a handler that maps one message string to a reply string.
 */
namespace Pelrebex.HPSEAFA.XMLAdapter
{
    public delegate string OnMessageDelegate(string message);
}
