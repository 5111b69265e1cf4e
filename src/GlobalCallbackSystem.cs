using System;
using System.Collections.Generic;

public static class GlobalCallbackSystem
{
    public interface CallbackInterface
    {
    }

    public interface GlobalCallbackInterface : CallbackInterface
    {
    }

    public interface LocalCallbackInterface : CallbackInterface
    {
    }

    private static class Callbacks<T>
    {
        public static readonly CallbackSystem<T> System = new CallbackSystem<T>();
    }

    public static void RegisterCallback<T>(T callback) => Callbacks<T>.System.Register(callback);

    public static void UnregisterCallback<T>(T callback) => Callbacks<T>.System.Unregister(callback);

    public static void Call<T>(Action<T> call) => Callbacks<T>.System.Call(call);
}

public class CallbackSystem<T>
{
    private readonly List<T> callbacks = new List<T>();

    public void Register(T callback) => callbacks.Add(callback);

    public void Unregister(T callback) => callbacks.Remove(callback);

    public virtual void Call(Action<T> call)
    {
        foreach (T callback in callbacks.ToArray())
        {
            call(callback);
        }
    }
}

// A weapon's own listeners, and every global listener of the same interface.
public class GlobalLocalCallbackSystem<T> : CallbackSystem<T>
{
    public override void Call(Action<T> call)
    {
        base.Call(call);
        GlobalCallbackSystem.Call(call);
    }
}
