/*
 * Byte-sized action outcome codes; the default value zero has no name.
 */
namespace CardShopCoop.Api
{
    public enum ActionDisposition : byte
    {
        Applied = 1,
        Reject = 2
    }
}
