/*
 * Static helpers that guard Unity Animator calls. Each setter, trigger and state call first checks
 * that the animator and its controller exist; parameter and trigger calls also check that a
 * parameter with the enum member's name is present. When a check fails, the call does nothing.
 * Lookups use ToString, so each enum member's name must match the controller's parameter, trigger,
 * state or clip name exactly, including case.
 */
using UnityEngine;

public enum AnimParams { none, bites, cakeSliceType, damaged, dead, direction, down, drink, hasCake, left, noticeMe, reachedCake, readyGlow, right, scared, sliceGlow, transitionToDay, transitionToNight, up, useB, walk, wiggle, worm_dive_speed, worm_rise_speed, worm_taunt_speed }
public enum AnimTriggers { blinkDouble, blinkSingle, cocoonEnd, cocoonStart, defeat, eggHatch, fire, grabCake, grabSlice, hammer, happy, hop, hopLeft, hopRight, jumpEnd, jumpExecute, jumpStart, layEggs, loseRocket, mallet, move, peck, sickle, sliceWholeStrawberryCake0, sliceWholeStrawberryCake1, sliceWholeStrawberryCake2, sliceWholeStrawberryCake3, start, throwRock, up, victory, wakeUp, web, webDone }
public enum AnimStates { Day, ReadyGlow, defeat, idle, victory, victoryScreenFadeIdle }

// Third party model animation calls
// Right now this just "wraps" the call with validity checks that Unity doesn't report

public class AnimationSystem : MonoBehaviour {
	
	// Checks if an Animator has the specified parameter
	public static bool HasParam(Animator animator, AnimParams param) {
		if (animator == null || animator.runtimeAnimatorController == null) {
			return false;
		}
		// Each call scans every parameter in turn. Triggers are parameters in Unity, so HasTrigger
		// below uses the same scan with the trigger's name.
		for (int i = 0; i < animator.parameterCount; i++) {
			if (animator.parameters[i].name == param.ToString()) {
				return true;
			}
		}
		return false;
	}

	// Checks if an Animator has the specified trigger
	public static bool HasTrigger(Animator animator, AnimTriggers trigger) {
		if (animator == null || animator.runtimeAnimatorController == null) {
			return false;
		}
		for (int i = 0; i < animator.parameterCount; i++) {
			if (animator.parameters[i].name == trigger.ToString()) {
				return true;
			}
		}
		return false;
	}

	public static void SetGlobalAnimSpeedFactor(Animator animator, float speedFactor) {
		if (animator == null) {
			return;
		}
		// Scales playback speed for the whole animator, so 1 is normal speed and 0.5 is half
		// speed.
		animator.speed = speedFactor;
	}

	public static void SetParamFloat(Animator animator, AnimParams param, float value) {
		if (animator == null || !HasParam(animator, param)) {
			return;
		}
		animator.SetFloat(param.ToString(), value);
	}

	public static void SetParamBool(Animator animator, AnimParams param, bool boolVal) {
		if (animator == null || !HasParam(animator, param)) {
			return;
		}
		animator.SetBool(param.ToString(), boolVal);
	}

	public static void SetParamInt(Animator animator, AnimParams param, int value) {
		if (animator == null || !HasParam(animator, param)) {
			return;
		}
		animator.SetInteger(param.ToString(), value);
	}

	public static void TriggerAnim(Animator animator, AnimTriggers trigger) {
		if (animator == null || !HasTrigger(animator, trigger)) {
			return;
		}
		animator.SetTrigger(trigger.ToString());
	}

	public static void ResetTrigger(Animator animator, AnimTriggers trigger) {
		if (animator == null || !HasTrigger(animator, trigger)) {
			return;
		}
		animator.ResetTrigger(trigger.ToString());
	}

	public static void SetState(Animator animator, AnimStates animState) {
		if (animator == null || animator.runtimeAnimatorController == null) {
			return;
		}
		// Unlike the setters, this checks only the controller, not whether a state with this name
		// exists.
		animator.Play(animState.ToString());
	}

	public static float GetAnimStateLength(Animator animator, AnimStates animState) {
		if (animator == null) {
			return 0;
		}
		RuntimeAnimatorController animatorController = animator.runtimeAnimatorController;

		if (animatorController == null) {
			return 0;
		}
		// Looks for a clip, not a state, that has the state's name, and returns that clip's length
		// in seconds. A missing animator, a missing controller and a missing clip all give 0, so a
		// caller cannot tell them apart from a zero-length clip.
		for (int i = 0; i < animatorController.animationClips.Length; i++) {
			if (animatorController.animationClips[i].name == animState.ToString()) {
				return animatorController.animationClips[i].length;
			}
		}
		return 0;
	}

	public static bool IsAnimatorInState(Animator animator, AnimStates animState) {
		if (animator == null) {
			return false;
		}
		// Compares only layer 0's current state, by short-name hash, so a state on any other layer
		// is never matched.
		return (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(animState.ToString()));
	}
}
