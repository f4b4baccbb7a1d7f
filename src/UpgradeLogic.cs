/*
 * Base for upgrade effects; the fromSave overload ignores the flag unless a subclass overrides it.
 */
using UnityEngine;

public abstract class UpgradeLogic : ScriptableObject
{
    public abstract void Execute(UpgradeState data);
    public virtual void Execute(UpgradeState data, bool fromSave) { Execute(data); }
}
