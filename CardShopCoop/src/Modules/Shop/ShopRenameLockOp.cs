/*
 * Holds the two byte codes that tell acquiring a lock from releasing it.
 */
using CardShopCoop.Api;
using UnityEngine;

namespace CardShopCoop.Modules.Shop
{
    internal static class ShopRenameLockOp
    {
        internal const byte Acquire = 0;
        internal const byte Release = 1;
    }
}
