// Stand-in for the Unity engine's coroutine types: Coroutine and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour m_Owner;
    internal readonly Stack<IEnumerator> m_Stack = new();
    internal object m_Wait;
    internal int m_Frame;
    internal float m_ResumeAt;
    internal bool m_Done;

    internal Coroutine(MonoBehaviour owner) => m_Owner = owner;
}

public sealed class WaitForSeconds(float seconds) : YieldInstruction
{
    internal readonly float m_Seconds = seconds;
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

// Waits each frame until keepWaiting turns false.
public abstract class CustomYieldInstruction
{
    public abstract bool keepWaiting { get; }
}

public sealed class WaitUntil(Func<bool> predicate) : CustomYieldInstruction
{
    public override bool keepWaiting => !predicate();
}
