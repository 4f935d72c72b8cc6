namespace CardShopCoop.Net.Networking
{
    /// <summary>
    /// Names one connect attempt. default(ConnectionId), with Value 0, names none.
    /// </summary>
    public readonly record struct ConnectionId(long Value);
}
