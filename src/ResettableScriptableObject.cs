/*
 * Base for ScriptableObject assets that subclasses must be able to reset.
 */
using UnityEngine;

public abstract class ResettableScriptableObject : ScriptableObject
{
    public abstract void Reset();
}
