/*
 * Replays the linked animation, restoring state afterwards, each time this object is enabled.
 */
using UnityEngine;

namespace GameCommon.Animations
{
	public class AnimateOnEnter : MonoBehaviour
	{
		public AnimBase anim;

		public void OnEnable()
		{
			StartCoroutine(anim.Animate());
		}
	}
}
