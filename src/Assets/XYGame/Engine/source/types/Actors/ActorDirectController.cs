/*
 * Sets an actor's idle flag. When the actor becomes idle and has an AnimationCC, it also plays
 * "Sit" and lowers the actor by a quarter unit (3/12).
 */
using JetBrains.Annotations;

[Bind(Bind.From.New)]
public class ActorDirectController {
	public void SetIdle([CanBeNull] ActorCC actor, bool v) {
		if(actor != null) {
			actor.idle = v;
			AnimationCC animationCc = actor.GetComponent<AnimationCC>();
			if(actor.idle && animationCc != null) {
				animationCc.SetAnimation("Sit");
				if(actor.transform == null) {
					throw new System.NullReferenceException(nameof(actor.transform));
				}
				actor.transform.position -= UnityEngine.Vector3.up * 3 / 12;
			}
		}
	}
}
