/*
 * Handles a 2D player being harmed by spikes or an infinite fall. CheckEnterTransition finds a
 * harming Harm2D among the actor's triggers, stores it and its trigger, maps its type to a death
 * type and notifies it. PostEnterBehaviour blocks movement and raises onPlayerHarmed. For spikes,
 * it pins the character kinematically to the closest point on the spike collider through a child
 * transform reparented onto that collider, and PostUpdateBehaviour reapplies that pin every frame.
 * It also plays the matching death animation, raises onPlayerDead at once or after a delay, and
 * fades the sprite from red. ExitBehaviour undoes these settings and blinks the sprite.
 */
using System.Collections.Generic;

using Lightbug.Utilities;
using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Rendering;

using DG.Tweening;
using Lightbug.CharacterControllerPro.Demo;
using DV.Utils;
using DV.Events;

namespace Lightbug.CharacterControllerPro.Demo
{

	[AddComponentMenu("Character/States/Marmot Harmed 2D")]
	/// <summary>
	/// An specific state for the 2D character to handle the case of dying.
	/// </summary>
	public class MarmotHarmed2D : NormalMovement2D
	{
		#region SerializeField

		[Space]
		public float harmedTime = 1f;

		[Header("References")]
		public Transform graphicsAnchor;

		public PlayerDeadGameEvent onPlayerDead;

		[Header("Visuals")]
		public SpriteRenderer sprite;
		public List<Harmed2D.DeathAnimation> Animations;
		public GameObjectGameEvent onPlayerHarmed;

		#endregion

		private Harm2D currentHarm;
		private Trigger currentHarmTrigger;

		private Harmed2D.Death deathType;
		private float harmedStart;

		private Vector3 spikesOffset;
		private Transform spikedPositionReference;

		private float lastEnteredTime;

		protected override void Awake()
		{
			base.Awake();
			// The helper object starts as a child of this character. The spikes case later
			// reparents it onto the spike so the pinned position follows the spike.
			GameObject reference = new GameObject("SpikedReference");
			reference.transform.parent = transform;
			spikedPositionReference = reference.transform;
		}

		protected override void Start()
		{
			base.Start();
		}

		public override void CheckExitTransition()
		{
		}

		/// <summary>
		/// Any harm type other than Spikes is treated as InfiniteFall.
		/// </summary>
		private Harmed2D.Death getDeathType(Harm2D.HarmType harm)
		{
			switch (harm)
			{
				case Harm2D.HarmType.Spikes:
					return Harmed2D.Death.Spikes;
				case Harm2D.HarmType.InfiniteFall:
					return Harmed2D.Death.InfiniteFall;
				default:
					return Harmed2D.Death.InfiniteFall;
			}
		}

		public override bool CheckEnterTransition( CharacterState fromState )
		{
			var triggers = CharacterActor.Triggers;
			for (int n = 0; n < triggers.Count; n++)
			{
				// The first harming trigger found wins. Both currentHarmTrigger and currentHarm
				// stay set for PostEnterBehaviour and PostUpdateBehaviour, which read the
				// trigger's collider.
				currentHarmTrigger = triggers[n];

				if (IndexedMonoBehaviour<Harm2D>.TryGetMonoBehaviour(currentHarmTrigger.gameObject, out currentHarm) && currentHarm.IsHarming())
				{
					deathType = getDeathType(currentHarm.harmType);
					currentHarm.harmedOther( 
						(CharacterActor.ColliderComponent as ColliderComponent2D).collider,
						Harm2D.HarmedType.Player);
					return true;
				}
			}
			return false;
		}

		protected override void PostEnterBehaviour( float dt, CharacterState fromState )
		{
			lastEnteredTime = Time.time;
			// Non-kinematic is the default; only the spikes case switches the actor to kinematic.
			CharacterActor.IsKinematic = false;
			bool changeColor = false;
			movementBlock = MovementBlock.allBlocked;

			onPlayerHarmed?.Raise(this, gameObject);

			switch (deathType)
			{
				case Harmed2D.Death.Spikes:
					{
						CharacterActor.IsKinematic = true;
						CharacterActor.SetBodySize(CharacterActor.DefaultBodySize);
						CharacterActor.Velocity = Vector3.zero;
						var angle = currentHarmTrigger.collider2D.transform.rotation.eulerAngles.z;
						var normal = Vector2.up.Rotate(angle);
						// Parenting to the spike transform makes the stored point move and rotate
						// with the spike.
						spikedPositionReference.parent = currentHarmTrigger.collider2D.transform;
						spikedPositionReference.position = currentHarmTrigger.collider2D.ClosestPoint(CharacterActor.Center);
						CharacterActor.Position = spikedPositionReference.position;
						graphicsAnchor.localRotation = Quaternion.Euler(0, 0, angle);
						// Facing is chosen from the spike's z rotation. For example, 90 degrees
						// faces right and 270 faces left, while angles within 30 degrees of 0 or
						// 180 keep the current facing. At 30 and 150 the earlier branch takes
						// precedence.
						if (angle <= 30 || angle >= 330)
						{
							CharacterActor.Forward = CharacterActor.Forward;
						}
						else if (angle >= 30 && angle <= 150)
						{
							CharacterActor.Forward = Vector3.right;
						}
						else if (angle >= 150 && angle <= 210)
						{
							CharacterActor.Forward = CharacterActor.Forward;
						}
						else
						{
							CharacterActor.Forward = -Vector3.right;
						}
						ignoreLookToInput = true;
						changeColor = true;
						break;
					}
				case Harmed2D.Death.InfiniteFall:
					{
						CharacterActor.Velocity = Vector3.zero;

						changeColor = true;
						break;
					}
			}

			float deathDelay = 0;
			// The first animation entry whose DeathType matches is used. If none matches,
			// deathDelay stays 0 and the death event fires immediately.
			for (int n = 0; n < Animations.Count; n++)
			{
				if (Animations[n].DeathType == deathType)
				{
					CharacterStateController.Animator.Play(Animations[n].StateName);
					deathDelay = Animations[n].DeathEventDelay;
					break;
				}
			}

				// Kill previous tween
			sprite.DOKill();
			// Earlier tweens on the sprite are killed first so a running fade or blink cannot
			// overwrite the red tint.
			sprite.color = Color.red;

			// Both handled death types set changeColor, so only an unmatched death type skips the
			// death event and fade.
			if (changeColor)
			{
				if (deathDelay <= 0)
				{
					onPlayerDead.Raise(this, new PlayerDead
					{
						player = CharacterActor,
						harmEntityName = getHarmName()
					});
				}
				else
				{
					onPlayerDead.RaiseDelayed(this, new PlayerDead
					{
						player = CharacterActor,
						harmEntityName = getHarmName()
					}, deathDelay);
				}
				sprite.DOColor(Color.white, harmedTime);
			}
		}

		/// <summary>
		/// Returns the harm object's hierarchy path, or "Unknown" when no harm is stored.
		/// </summary>
		private string getHarmName()
		{
			if (currentHarm != null)
			{
				return currentHarm.gameObject.GetPath();
			}
			else
			{
				return "Unknown";
			}
		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{

			currentHarm = null;
			CharacterActor.IsKinematic = false;
			// Resetting to None stops PostUpdateBehaviour from pinning the character after
			// leaving.
			deathType = Harmed2D.Death.None;
			forceLookTo = null;
			ignoreLookToInput = false;
			movementBlock = MovementBlock.allAllowed;
			graphicsAnchor.localPosition = Vector3.zero;
			graphicsAnchor.localRotation = Quaternion.identity;
			CharacterActor.PlanarVelocity = Vector3.zero;

			float spriteBlinkRate = 0.1f;
			// The loop count comes from harmedTime; for example, 1s at a 0.1s rate gives 10 yoyo
			// loops. OnComplete forces plain white so the blink never ends tinted.
			sprite.DOColor(Color.white, spriteBlinkRate).SetLoops((int)(harmedTime / spriteBlinkRate), LoopType.Yoyo).OnComplete( () => {
				sprite.color = Color.white;
			});

        }

        public override void PostUpdateBehaviour(float dt)
        {
			base.PostUpdateBehaviour(dt);
			// Reapplied after the base update so movement code cannot drag the character off the
			// spike.
			if (deathType == Harmed2D.Death.Spikes)
            {
				var angle = currentHarmTrigger.collider2D.transform.rotation.eulerAngles.z;
				graphicsAnchor.localRotation = Quaternion.Euler(0, 0, angle);
				base.CharacterActor.Position = spikedPositionReference.position;
				CharacterActor.Velocity = Vector3.zero;
			}
        }

        public override void UpdateAnimatorParamaters() {  }

	}

}
