/*
 * A shared view of a shelf-change request: its action id, the shelf, the compartment, the item
 * type and the count.
 */
using System;
using CardShopCoop.Net;

namespace CardShopCoop.Modules.World
{
    internal interface IShelfMutation
    {
        Guid ActionId { get; }
        InteractableObject Shelf { get; set; }
        int Compartment { get; set; }
        EItemType ItemType { get; set; }
        int ItemCount { get; set; }
    }
}
