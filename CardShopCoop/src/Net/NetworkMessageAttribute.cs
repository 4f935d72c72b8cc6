/*
 * NetworkMessage records a Reliability setting on a message class, and MessageHandler marks a
 * handler method, optionally with an explicit message type.
 */
using System;
using CardShopCoop.Net.Protocol;

namespace CardShopCoop.Net
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class NetworkMessageAttribute : Attribute
    {
        public Reliability Reliability { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class MessageHandlerAttribute : Attribute
    {
        public Type MessageType { get; }

        public MessageHandlerAttribute() { }

        /// <summary>
        /// An obsolete form that names the message type directly. It throws on a null type, whereas
        /// the parameterless constructor leaves MessageType null.
        /// </summary>
        [Obsolete("Use the parameterless [MessageHandler] and put the message type in the handler signature.")]
        public MessageHandlerAttribute(Type messageType)
        {
            MessageType = messageType ?? throw new ArgumentNullException(nameof(messageType));
        }
    }
}
