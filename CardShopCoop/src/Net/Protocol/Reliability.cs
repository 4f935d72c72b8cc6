/*
 * Two delivery classes for messages: reliable or transient.
 */
namespace CardShopCoop.Net.Protocol
{
    public enum Reliability
    {
        Reliable,
        Transient
    }
}
