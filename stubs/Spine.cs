// Plain stand-in for the Spine runtime (Spine.Unity), not the real library: the skeleton art is
// blank, so an animation has no length (TrackEntry.endTime is 0) and nothing is drawn.
using UnityEngine;

namespace Spine
{
	public class TrackEntry
	{
		public string animationName;
		public bool loop;
		public float endTime;
	}

	public class AnimationState
	{
		public float TimeScale = 1f;
		public TrackEntry current;

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			current = new TrackEntry { animationName = animationName, loop = loop };
			return current;
		}

		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			return new TrackEntry { animationName = animationName, loop = loop };
		}
	}

	public class Skeleton
	{
		public float A = 1f;
	}
}

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		public Spine.AnimationState state = new Spine.AnimationState();
		public Spine.Skeleton skeleton = new Spine.Skeleton();
	}
}
