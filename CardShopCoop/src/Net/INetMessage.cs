using System;

namespace CardShopCoop.Net
{
    /// <summary>
    /// Marks a class that goes on the wire. Each sent message's type must also carry [NetworkMessage].
    /// </summary>
    public interface INetMessage
    {
    }

    /// <summary>
    /// A message that names the prediction it answers or starts.
    /// </summary>
    public interface IPredictedMessage
    {
        Guid PredictionId { get; set; }
    }
}
