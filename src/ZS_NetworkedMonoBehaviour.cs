using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zero_SharedCSharpCode;
using Zero_SharedCSSharpCode;

public enum EInstancedGameMessages
{
    MassZombieMovementMessage,
    SpawnZombieMessage,
    RemoveZombieMessage,
    ZombieStateMessage
}

public enum EMessageReliability
{
    Reliable,
    UnreliableOrdered
}

// A message to one networked object, which finds it by instance ID on every machine.
public abstract class InstancedGameMessage
{
    protected InstancedGameMessage(EInstancedGameMessages type)
    {
        Type = type;
    }

    public EInstancedGameMessages Type { get; }

    public void Parse(IMessageInterface parser) => OnParse(parser);

    protected virtual void OnParse(IMessageInterface parser)
    {
    }
}

public struct ZS_InstanceID
{
    private static int sLastHostID;

    public int id;

    public static ZS_InstanceID GetHostID() => new ZS_InstanceID { id = ++sLastHostID };

    public void Parse(IMessageInterface parser) => parser.Serialize(ref id, "InstanceID");
}

public static class ZS_NetworkComponentContainer
{
    private static readonly Dictionary<ZS_InstanceID, ZS_NetworkedMonoBehaviour> objects = new Dictionary<ZS_InstanceID, ZS_NetworkedMonoBehaviour>();

    public static ZS_NetworkedMonoBehaviour GetNetworkedObject(ZS_InstanceID instanceID) => objects.GetValueOrDefault(instanceID);

    public static void Register(ZS_NetworkedMonoBehaviour networked) => objects[networked.InstanceID] = networked;

    public static void Unregister(ZS_NetworkedMonoBehaviour networked)
    {
        if (GetNetworkedObject(networked.InstanceID) == networked)
        {
            objects.Remove(networked.InstanceID);
        }
    }

    // A packet: the instance ID, the message type, then the message.
    public static void Receive(byte[] data)
    {
        var parser = new MessageStream(data);
        var instanceID = new ZS_InstanceID();
        instanceID.Parse(parser);
        int type = 0;
        parser.Serialize(ref type, "type");
        GetNetworkedObject(instanceID)?.Receive((EInstancedGameMessages)type, parser);
    }
}

public class ZS_NetworkedMonoBehaviour : MonoBehaviour
{
    private readonly Dictionary<EInstancedGameMessages, Action<IMessageInterface>> handlers = new Dictionary<EInstancedGameMessages, Action<IMessageInterface>>();
    private UnityAction networkTick;
    private ZS_InstanceID instanceID;

    public ZS_InstanceID InstanceID
    {
        get => instanceID;
        set
        {
            ZS_NetworkComponentContainer.Unregister(this);
            instanceID = value;
            ZS_NetworkComponentContainer.Register(this);
        }
    }

    #region Game Engine Methods
    private void Update()
    {
        networkTick?.Invoke();
    }

    private void OnDisable()
    {
        ZS_NetworkComponentContainer.Unregister(this);
    }
    #endregion

    public void NetworkTickCurrentUpdateRegister(UnityAction action) => networkTick += action;

    public void Register<T>(EInstancedGameMessages type, UnityAction<T> handler) where T : InstancedGameMessage, new()
    {
        handlers[type] = parser =>
        {
            T message = ObjectPoolingSystem.GetInstance<T>();
            message.Parse(parser);
            handler(message);
            ObjectPoolingSystem.ReturnInstance(message);
        };
    }

    public void Receive(EInstancedGameMessages type, IMessageInterface parser) => handlers[type](parser);

    #region Sending
    public void SendNetworkMessage(InstancedGameMessage message, bool returnToPool, EMessageReliability reliability)
    {
        SendNetworkMessage(PlatformIntegration_Networking.ESendTo.AllPlayers, message, returnToPool, reliability);
    }

    public void SendNetworkMessage(PlatformIntegration_Networking.ESendTo sendTo, InstancedGameMessage message, bool returnToPool, EMessageReliability reliability)
    {
        Send(sendTo, PlayerIdentity.kInvalidPlayerIdentity, message, returnToPool, reliability);
    }

    public void SendNetworkMessage(PlayerIdentity player, InstancedGameMessage message, bool returnToPool, EMessageReliability reliability)
    {
        Send(PlatformIntegration_Networking.ESendTo.Player, player, message, returnToPool, reliability);
    }

    private void Send(PlatformIntegration_Networking.ESendTo sendTo, PlayerIdentity player, InstancedGameMessage message, bool returnToPool, EMessageReliability reliability)
    {
        var writer = new MessageStream();
        int type = (int)message.Type;
        instanceID.Parse(writer);
        writer.Serialize(ref type, "type");
        message.Parse(writer);
        PlatformIntegrationBase.Networking.Send(new PlatformIntegration_Networking.Packet(writer.ToArray(), message.Type, sendTo, player, reliability));
        if (returnToPool)
        {
            ObjectPoolingSystem.ReturnInstance(message);
        }
    }
    #endregion
}
