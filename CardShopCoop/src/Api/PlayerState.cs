/*
 * Holds one player's multiplayer snapshot, written either locally or from received data, and turns
 * a raw hold byte with int and card lists into a typed hold, item types and held cards. Position
 * and movement, hold and model are set independently, each with its own Has flag, and
 * MarkUnavailable resets all of them together. Remote writes stamp a Stopwatch receipt that Age
 * turns into elapsed time, while local writes clear it. Missing values fall back to shared empty
 * lists, None, identity rotation or model index 0, so the exposed lists are never null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace CardShopCoop.Api
{
    public interface IActionValue
    {
        Guid ActionId { get; }

        bool Rejected { get; }
    }

public enum PlayerHoldState : byte
{
    None = 0,
    Box = 1,
    Items = 2,
    Cards = 3,
    CardAlbum = 4
}

    /// <summary>
    /// Multiplayer state snapshot: live local values or last received remote values.
    /// Held cards are copied before storage.
    /// Unknown values use empty lists or model index 0.
    /// </summary>
    public sealed class PlayerState
    {
        /// <summary>
        /// Shared empty read-only lists used whenever nothing is held, so no new list is built per
        /// reset.
        /// </summary>
        private static readonly IReadOnlyList<EItemType> NoItems = Array.AsReadOnly(Array.Empty<EItemType>());
        private static readonly IReadOnlyList<CardData> NoCards = Array.AsReadOnly(Array.Empty<CardData>());
        /// <summary>
        /// Box holds use the int list positionally: element 0 is the big-box flag and element 1 the
        /// product type.
        /// </summary>
        private const int BoxIsBigIndex = 0;
        private const int BoxProductIndex = 1;

        internal PlayerState(int playerId, bool isLocal)
        {
            PlayerId = playerId;
            IsLocal = isLocal;
        }

        internal int PlayerId { get; }

        internal bool IsLocal { get; }

        internal bool HasState { get; set; }

        internal bool HasHold { get; set; }

        internal bool HasModel { get; set; }

        internal byte HoldByte { get; set; }

        /// <summary>
        /// Stopwatch timestamp of the last remote write; zero means local or no state, and Age then
        /// reports zero.
        /// </summary>
        internal long Receipt { get; set; }

        /// <summary>
        /// Non-null only for Box or Items holds whose incoming list was non-empty; otherwise null.
        /// </summary>
        internal int[] RawHoldTypes { get; set; }

        internal CardData[] RawHoldCards { get; set; }

        public bool IsAvailable { get { return HasState; } }

        public IReadOnlyList<EItemType> HeldItemTypes { get; internal set; } = NoItems;

        public IReadOnlyList<CardData> HeldCards { get; internal set; } = NoCards;

        public Vector3 Position { get; internal set; }

        public float Yaw { get; internal set; }

        public Vector3 CameraPosition { get; internal set; }

        public Quaternion CameraRotation { get; internal set; }

        public float Speed { get; internal set; }

        public bool Crouching { get; internal set; }

        public PlayerHoldState Hold { get; internal set; }

        public bool IsHoldingBigBox { get; internal set; }

        public bool IsFemale { get; internal set; }

        public int ModelIndex { get; internal set; }

        /// <summary>Monotonic age of a remote observation. Local state is current and returns zero.</summary>
        public TimeSpan Age
        {
            get
            {
                if (IsLocal || !HasState || Receipt == 0L) return TimeSpan.Zero;
                // Stopwatch ticks are turned into seconds through Frequency, so a delta of 2 ×
                // Frequency gives two seconds; a zero or negative delta is reported as zero.
                long delta = Stopwatch.GetTimestamp() - Receipt;
                return delta <= 0L
                    ? TimeSpan.Zero
                    : TimeSpan.FromSeconds(delta / (double)Stopwatch.Frequency);
            }
        }

        internal void SetLocalState(
            Vector3 position,
            float yaw,
            Vector3 cameraPosition,
            Quaternion cameraRotation,
            float speed,
            bool crouching)
        {
            Position = position;
            Yaw = yaw;
            CameraPosition = cameraPosition;
            CameraRotation = cameraRotation;
            Speed = speed;
            Crouching = crouching;
            // Clearing the receipt makes Age report zero for local writes, unlike SetRemoteState,
            // which stamps the current time.
            Receipt = 0L;
            HasState = true;
        }

        internal void SetRemoteState(
            Vector3 position,
            float yaw,
            Vector3 cameraPosition,
            Quaternion cameraRotation,
            float speed,
            bool crouching)
        {
            Position = position;
            Yaw = yaw;
            CameraPosition = cameraPosition;
            CameraRotation = cameraRotation;
            Speed = speed;
            Crouching = crouching;
            Receipt = Stopwatch.GetTimestamp();
            HasState = true;
        }

        internal void SetHold(byte hold, IReadOnlyList<int> holdTypes, IReadOnlyList<CardData> holdCards)
        {
            // HoldByte keeps the raw byte while Hold gets the mapped value, so an unknown byte
            // such as 9 is stored but reads as None and drops any types or cards.
            PlayerHoldState holdState = ToHoldState(hold);
            HoldByte = hold;
            Hold = holdState;

            if ((holdState == PlayerHoldState.Box || holdState == PlayerHoldState.Items) &&
                holdTypes != null &&
                holdTypes.Count > 0)
            {
                RawHoldTypes = CopyInts(holdTypes);
            }
            else
            {
                RawHoldTypes = null;
            }

            // Needs a non-empty copy and a non-zero first element; types [1, 7] read as a big box,
            // while [0, 7] give a box that is not big.
            IsHoldingBigBox = holdState == PlayerHoldState.Box &&
                              RawHoldTypes != null &&
                              RawHoldTypes.Length > 0 &&
                              RawHoldTypes[BoxIsBigIndex] != 0;

            // Builds item types from the stored copy rather than the caller's list.
            EItemType[] parsedItemTypes = BuildHeldItemTypes(holdState, RawHoldTypes);
            HeldItemTypes = parsedItemTypes.Length != 0 ? Array.AsReadOnly(parsedItemTypes) : NoItems;

            if (holdState == PlayerHoldState.Cards && holdCards != null && holdCards.Count > 0)
            {
                // Each non-null card becomes a new CardData filled by CopyData; HeldCards wraps a
                // second such pass, so it holds different instances from RawHoldCards.
                CardData[] copiedCards = CopyNonNullCards(holdCards);
                RawHoldCards = copiedCards.Length == 0 ? null : copiedCards;
                HeldCards = copiedCards.Length != 0
                    ? Array.AsReadOnly(CopyNonNullCards(copiedCards))
                    : NoCards;
            }
            else
            {
                RawHoldCards = null;
                HeldCards = NoCards;
            }

            // Set even when the hold maps to None, so HasHold only tells that a hold update
            // arrived.
            HasHold = true;
        }

        internal void SetModel(bool female, int modelIndex)
        {
            IsFemale = female;
            ModelIndex = modelIndex;
            HasModel = true;
        }

        internal void ClearModel()
        {
            IsFemale = false;
            ModelIndex = 0;
            HasModel = false;
        }

        internal void MarkUnavailable()
        {
            HasState = false;
            Receipt = 0L;
            Position = default(Vector3);
            Yaw = 0f;
            CameraPosition = default(Vector3);
            // Identity rather than default, because a default Quaternion is all zeros and not a
            // valid rotation.
            CameraRotation = Quaternion.identity;
            Speed = 0f;
            Crouching = false;
            ClearHold();
            ClearModel();
        }

        private void ClearHold()
        {
            HasHold = false;
            HoldByte = 0;
            Hold = PlayerHoldState.None;
            IsHoldingBigBox = false;
            RawHoldTypes = null;
            RawHoldCards = null;
            HeldItemTypes = NoItems;
            HeldCards = NoCards;
        }

        private static PlayerHoldState ToHoldState(byte hold)
        {
            // Casting the byte to the enum then listing each named case sends zero and anything
            // above CardAlbum to None.
            switch ((PlayerHoldState)hold)
            {
                case PlayerHoldState.Box:
                    return PlayerHoldState.Box;
                case PlayerHoldState.Items:
                    return PlayerHoldState.Items;
                case PlayerHoldState.Cards:
                    return PlayerHoldState.Cards;
                case PlayerHoldState.CardAlbum:
                    return PlayerHoldState.CardAlbum;
                default:
                    return PlayerHoldState.None;
            }
        }

        private static EItemType[] BuildHeldItemTypes(PlayerHoldState hold, int[] holdTypes)
        {
            // A Box gives at most one item type, taken from index 1, so a one-element list gives
            // none; Items casts every element, so [3, 5] gives two types; any other hold gives an
            // empty array.
            if (holdTypes == null || holdTypes.Length == 0) return Array.Empty<EItemType>();
            if (hold == PlayerHoldState.Box)
            {
                return holdTypes.Length > BoxProductIndex
                    ? new[] { (EItemType)holdTypes[BoxProductIndex] }
                    : Array.Empty<EItemType>();
            }

            if (hold != PlayerHoldState.Items) return Array.Empty<EItemType>();

            EItemType[] items = new EItemType[holdTypes.Length];
            for (int i = 0; i < items.Length; i++) items[i] = (EItemType)holdTypes[i];
            return items;
        }

        private static int[] CopyInts(IReadOnlyList<int> values)
        {
            int[] copy = new int[values.Count];
            for (int i = 0; i < copy.Length; i++) copy[i] = values[i];
            return copy;
        }

        /// <summary>
        /// Counts non-null entries first to size the array exactly, then copies in a second pass;
        /// when every entry is null it returns the shared empty array.
        /// </summary>
        private static CardData[] CopyNonNullCards(IReadOnlyList<CardData> values)
        {
            int count = 0;
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] != null) count++;
            }

            if (count == 0) return Array.Empty<CardData>();
            CardData[] copy = new CardData[count];
            int index = 0;
            for (int i = 0; i < values.Count; i++)
            {
                if (values[i] == null) continue;
                CardData card = new CardData();
                card.CopyData(values[i]);
                copy[index++] = card;
            }

            return copy;
        }

    }
}
