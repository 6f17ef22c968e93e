/*
 * Non-generic base that lets callers register and unregister objects without knowing a system's
 * component info type.
 */
using UnityEngine;

public abstract class MetaAbstractSystem : MonoBehaviour
{
	public abstract void Register(ComponentInfo ci, GameObject gameObject);

	public abstract void UnRegister(GameObject gameObject);
}
