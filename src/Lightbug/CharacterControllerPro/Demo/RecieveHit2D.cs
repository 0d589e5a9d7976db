/*
 * Handles a 2D enemy taking hits. CheckEnterTransition looks for a harming Harm2D in HitHarms that
 * is new or has a higher harmIndex, then notifies it. It either enters this state or, while
 * keepPrevAction allows, applies the hit without leaving the current state. EnterBehaviour resets
 * the animation, faces the hitter, picks the normal or big impulse and calls RecieveHit.
 * RecieveHit raises events, plays audio, spawns a splash, damages Health and queues Dead2D or a
 * health-specific state. UpdateBehaviour drives the recoil along the impulse curve. The state
 * leaves for whenDoneGoTo once animationFinished fires, and otherwise queues itself while
 * reentrantHit is set.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;

using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using Lightbug.Utilities;

using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using DV.Events;
using DV.Utils;

namespace Lightbug.CharacterControllerPro.Demo
{

	[AddComponentMenu("Character/States/RecieveHit 2D")]
	/// <summary>
	/// A state for a 2D character that receives a hit.
	/// </summary>
	public class RecieveHit2D : CharacterState
	{
		[Serializable]
		public class Impulse
		{
			public enum Direction
			{
				PlayerForward,
				PlayerBackward,
				HitDirection
			}

			public Direction direction;
			public float duration = 0.2f;
			public AnimationCurve curve = null;
			public float maxVelocity = 10f;
			public ParticleSystem particles = null;

			/// <summary>
			/// The two Player directions come from the actor's facing, and HitDirection from the
			/// stored hit direction, all normalized. Unknown values fall back to forward.
			/// </summary>
			public Vector3 getDirection(CharacterActor actor, Vector3 lastHitDirection)
            {
                switch (direction)
                {
                    case Direction.PlayerForward:
                        return actor.Forward.normalized;
                    case Direction.PlayerBackward:
                        return -actor.Forward.normalized;
                    case Direction.HitDirection:
                        return lastHitDirection.normalized;
                    default:
                        return actor.Forward.normalized;
                }
			}
		}

		/// <summary>
		/// Each entry maps an exact remaining health value to the state queued when a hit leaves
		/// Health at that value.
		/// </summary>
		[Serializable]
		public class HealthStates
		{
			public int health;
			public CharacterState state;
		}

		#region SerializeField

		[SerializeField]
		protected NormalMovementParameters movementParameters = null;

		[Space]
		public List<Harm2D.HarmType> HitHarms = new List<Harm2D.HarmType>(new [] {Harm2D.HarmType.PlayerHit} );

		[SerializeField]
		protected bool reentrantHit = true;

		[SerializeField]
		protected AnimationGameEvent animationFinished = null;

		[SerializeField]
		protected EnemyHealth Health = null;

		[SerializeField]
		protected CharacterState whenDoneGoTo = null;

		[Space]
		[SerializeField]
		protected Impulse hitImpulse = new Impulse();

		[SerializeField]
		protected bool keephitImpulseOnDeath = false;

		[Header("Big Hit")]
		[SerializeField]
		protected int bigHitReentries = -1;

		[SerializeField]
		protected Impulse bigHitImpulse = new Impulse();

		[Header("Hit State")]
		[SerializeField]
		protected List<HealthStates> healthStates = new List<HealthStates>();

		[Space]
		[SerializeField]
		protected List<Component> disableOnEnter = new List<Component>();

		[SerializeField]
		protected TimeBubblePack timeBubblesHit = null;

		[SerializeField]
		protected TimeBubblePack timeBubblesDeath = null;


		[SerializeField]
		protected Harm2DGameEvent harmEvent = null;
		[SerializeField]
		protected FloatGameEvent hitFreezeEvent = null;

		[SerializeField]
		protected PoolInstantiator HitSplash;

		[Space]
		[SerializeField]
		protected bool keepPrevAction;
		[SerializeField]
		protected int keepPrevActionTimes = int.MaxValue;

		// Audio
		[Header("Sounds")]
		public EventReference recieveHitEvent;
		public EventReference recieveBigHitEvent;
		public List<PlaySound> recieveHitSounds = new List<PlaySound>();
		#endregion

		private GravityProcessor gravityProcessor;
		private Harm2D lastHarm;
		/// <summary>
		/// Paired with lastHarm so the same harm object can hit again only after its harmIndex
		/// increases.
		/// </summary>
		private int lastHarmIndex;
		private bool doneWithAnimation = false;
		private float impulseCursor = 0;
		private Impulse currentImpulse;

		[NonSerialized]
		public Vector3 lastHitDirection;

		private int reEnterTimes;

		private int timesActionKept;


		public Harm2D getLastHarm()
        {
			return lastHarm;
        }


		protected override void Start()
		{
			base.Start();
            
			//Set up the gravity processor with its parameters.
			gravityProcessor = new GravityProcessor( CharacterActor, movementParameters, this );

			// The event only counts while this state is current, so another state's animation end
			// does not end the hit.
			animationFinished.AddListener(this, (c, e) =>
			{
				if (isCurrent)
				{
					doneWithAnimation = true;
					return true;
				} 
				return false;
			});
		}

        public override void CheckExitTransition()
		{

			// Self-queuing while the hit animation is still playing lets a further hit re-enter
			// the state.
			if (doneWithAnimation)
            {
                CharacterStateController.EnqueueTransition(whenDoneGoTo);
            } else if (reentrantHit)
            {
				CharacterStateController.EnqueueTransition(this);
			}

		}


		public override bool CheckEnterTransition( CharacterState fromState )
		{

			var triggers = CharacterActor.Triggers;
			for (int n = 0; n < triggers.Count; n++)
			{
				if (IndexedMonoBehaviour<Harm2D>.TryGetMonoBehaviour(triggers[n].gameObject, out var harm) && harm.IsHarming() &&
                    HitHarms.Contains(harm.harmType))
                {
					// A different harm always counts. The same harm counts again only with a
					// larger index; with lastHarmIndex 3, an index of 3 is ignored and 4 is
					// accepted.
					if (lastHarm != harm || harm.harmIndex > lastHarmIndex)
					{
						lastHarm = harm;
						lastHitDirection = lastHarm.Direction;
						lastHarmIndex = lastHarm.harmIndex;
						lastHarm.harmedOther((CharacterActor.ColliderComponent as ColliderComponent2D).collider, Harm2D.HarmedType.Enemy);

						// For example, with keepPrevActionTimes 2, the first two qualifying hits
						// are absorbed unless lethal, and the third resets the count and enters.
						// Lethal hits always enter so the death path runs.
						if (keepPrevAction && timesActionKept < keepPrevActionTimes)
                        {
							timesActionKept++;

							if (Health && Health.DiesWithHarm(lastHarm.Damage))
                            {
								return true;
							} else
                            {
								// The hit is applied here because the state will not be entered
								// and EnterBehaviour will not run.
								RecieveHit();
								return false;
							}
						} else
                        {
							timesActionKept = 0;
							return true;
						}
					}
				}
			}

			return false;
		}


		public override void EnterBehaviour( float dt, CharacterState fromState )
		{
			currentImpulse = hitImpulse;
			// Components are disabled only when arriving from another state. Self re-entries
			// instead count toward a big hit.
			if (fromState != this)
            {
                disableOnEnter.DisableAll();
			} else
            {
				reEnterTimes++;
				// With bigHitReentries 3, re-entries 1 and 2 use the normal impulse. The third
				// uses bigHitImpulse, plays the big-hit sound and restarts the count.
				if (bigHitReentries > 0 && reEnterTimes == bigHitReentries)
                {
					reEnterTimes = 0;
					currentImpulse = bigHitImpulse;
					recieveBigHitEvent.PlayOneShot(CharacterActor);
				}
			}


			//Clear the variables.
			CharacterStateController.Animator.Play("Hit", 0, 0);
			CharacterActor.Velocity = Vector3.zero;
			// Faces against the hit: a hit with positive x turns the character left.
			CharacterActor.Forward = lastHitDirection.x < 0 ? Vector3.right : -Vector3.right;
			impulseCursor = 0;
			doneWithAnimation = false;

			RecieveHit();
		}

		private bool RecieveHit()
		{
			harmEvent?.Raise(this, EventScope.ParentToChildren, lastHarm, CharacterActor.gameObject);
            recieveHitEvent.PlayOneShot(CharacterActor);
			hitFreezeEvent?.Raise(this, -1);

			if (HitSplash)
            {
				// The splash sits one body width to the hit's side and is mirrored by the x scale.
				var flipped = lastHitDirection.x > 0;
				var before = HitSplash.transform.localPosition;
				HitSplash.transform.localPosition = new Vector3((flipped ? 1 : -1) * CharacterActor.BodySize.x, before.y, before.z);
				var options = new PoolInstantiator.InstantiationDetails(Vector3.zero, Vector3.zero, new Vector3(flipped ? 1 : -1, 1, 1), false, 0, 0, false, Color.white, false);
				HitSplash.Instantiate(options);
			}

			// Harm to health
			if (Health)
			{
				Health.Harm(lastHarm.Damage);
				if (Health.isDead)
				{
					CharacterStateController.EnqueueTransition<Dead2D>();
					if (!keephitImpulseOnDeath)
					{
						// Pushing the cursor past 1 makes UpdateBehaviour skip the recoil on a
						// lethal hit.
						impulseCursor = 10;
					}
                    if (lastHarm.harmingActor != null)
						timeBubblesDeath?.Trigger(lastHarm.harmingActor.transform, transform, this, lastHarm.harmingActor.Up * (lastHarm.harmingActor.BodySize.y - 0.1f));
				} else
				{
                    if (lastHarm.harmingActor != null)
						timeBubblesHit?.Trigger(lastHarm.harmingActor.transform, transform, this, lastHarm.harmingActor.Up * (lastHarm.harmingActor.BodySize.y - 0.1f));
					// Only the first entry whose health exactly equals the remaining health is
					// queued.
					for (int n = 0; n < healthStates.Count; n++)
					{
						if (healthStates[n].health == Health.health)
						{
							CharacterStateController.EnqueueTransition(healthStates[n].state);
							break;
						}
					}
				}

				return Health.isDead;
			}
			return false;
		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{
			// Leaving for another state clears the re-entry count, so big hits need consecutive
			// re-entries.
			if (toState != this)
            {
				reEnterTimes = 0;
            }

			StopAllCoroutines();
			if (currentImpulse != null && currentImpulse.particles != null)
				currentImpulse.particles.Stop();
		}

		public override void UpdateBehaviour( float dt )
		{

			//Update the gravity.
			gravityProcessor.UpdateGravity( dt );

			//If the impulse time hasn't been reached yet...
			if (currentImpulse.duration > 0 && impulseCursor < 1)
			{
				if (currentImpulse.particles != null && !currentImpulse.particles.isPlaying)
					currentImpulse.particles.Play();
				//The Impulse curve is evaluated checking the direction...
				Vector3 recoilImpulse = currentImpulse.maxVelocity * currentImpulse.curve.Evaluate( impulseCursor ) * currentImpulse.getDirection(CharacterActor, lastHitDirection);

				//...and it is assigned to the velocity.
				CharacterActor.PlanarVelocity = recoilImpulse;

				//Increase the impulse time
				float deltaStep = dt / currentImpulse.duration;
				impulseCursor += deltaStep;
				// When the impulse completes, planar velocity is zeroed so the recoil does not
				// carry on sliding.
				if (impulseCursor >= 1)
				{
					if (currentImpulse.particles != null)
						currentImpulse.particles.Stop();
					CharacterActor.PlanarVelocity = Vector2.zero;
				}
			}
		}
	}

}
