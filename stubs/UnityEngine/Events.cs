// Stand-in for the Unity engine's UnityEvent, UnityEvent<T> and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase
{
    private protected List<Delegate> m_Calls = new();

    // A copy for Instantiate: listeners on components inside the original move to their copies.
    internal UnityEventBase Copy(Dictionary<object, Object> map)
    {
        UnityEventBase copy = (UnityEventBase) Activator.CreateInstance(GetType(), true);
        copy.m_Calls = m_Calls.ConvertAll(call => (Delegate) Cloner.Remap(call, map));
        return copy;
    }
}

public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => m_Calls.Add(call);

    public void Invoke()
    {
        foreach (UnityAction call in m_Calls.ToArray())
        {
            call();
        }
    }
}

public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

    public void Invoke(T0 arg0)
    {
        foreach (UnityAction<T0> call in m_Calls.ToArray())
        {
            call(arg0);
        }
    }
}
