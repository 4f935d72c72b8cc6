// Stand-in for the shop game's own classes that the project names: plain components and data with only the
// members it calls.
using UnityEngine;

public class InteractableObject : MonoBehaviour { }

public class InteractablePlayTable : InteractableObject { }

public class InteractablePackagingBox : InteractableObject { }

public class Customer : MonoBehaviour { }

public class Worker : MonoBehaviour { }

public enum EItemType { }

public class CardData
{
    public int CardId;
    public bool Foil;

    public void CopyData(CardData other)
    {
        CardId = other.CardId;
        Foil = other.Foil;
    }
}

/// <summary>The game's local player: the values the plug-in reads each frame.</summary>
public sealed class LocalPlayer
{
    public static LocalPlayer Current;

    public Vector3 Position;
    public float Yaw;
    public Vector3 CameraPosition;
    public Quaternion CameraRotation;
    public float Speed;
    public bool Crouching;
    public byte Hold;
    public int[] HoldTypes;
    public CardData[] HoldCards;
    public bool IsFemale;
    public int ModelIndex;
}
