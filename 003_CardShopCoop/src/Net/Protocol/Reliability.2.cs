namespace CardShopCoop.Net.Protocol
{
    public enum Reliability { Reliable, Transient }
}
