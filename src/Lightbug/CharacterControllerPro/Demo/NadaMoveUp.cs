using System.Collections;
using System.Collections.Generic;

using Lightbug.Utilities;

using Lightbug.CharacterControllerPro.Core;
using Lightbug.CharacterControllerPro.Implementation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace Lightbug.CharacterControllerPro.Demo
{

	[AddComponentMenu("Character/States/NadaMoveUp 2D")]
	/// <summary>
	/// A state that moves a 2D character upwards along a curve.
	/// </summary>
	public class NadaMoveUp : CharacterState
	{
		#region SerializeField

		[SerializeField]
		protected float moveUpTime = 2f;

		[SerializeField]
		protected AnimationCurve movementUpCurve = AnimationCurve.Linear(0, 0, 1, 1);

		[SerializeField]
		protected float displacement = 5;

		[SerializeField]
		protected ParticleSystem upParticles = null;

		[SerializeField]
		protected UnityEvent OnMoveUp;

		#endregion

		protected override void Start()
		{
			base.Start();
		}

		/// <summary>
		/// The curve is sampled on normalized time 0..1 and scaled by displacement. With the
		/// default 0-to-1 curve, the character rises displacement units. Particles fire once, after
		/// 25% of moveUpTime.
		/// </summary>
		IEnumerator MoveUp()
        {
			OnMoveUp.Invoke();
			float spent = 0;
			Vector2 startPosition = CharacterActor.Position;
			bool dusted = false;
			do
			{
				var r = spent / moveUpTime;
				if (r > 0.25f && !dusted)
                {
					dusted = true;
					upParticles.Play();
				}
				CharacterActor.Position = startPosition + Vector2.up * displacement * movementUpCurve.Evaluate(spent / moveUpTime);

				yield return null;
				// The do-while runs at least one frame even when moveUpTime is 0, though r then
				// divides by zero.
				spent += Time.deltaTime;
            } while (spent <= moveUpTime);
		}

		/// <summary>
		/// Nothing exits this state from here, so another state must take over.
		/// </summary>
		public override void CheckExitTransition()
		{
		}


		public override bool CheckEnterTransition( CharacterState fromState )
		{
			return true;
		}


		public override void EnterBehaviour( float dt, CharacterState fromState )
		{

			//Clear the variables.
			CharacterActor.Velocity = Vector2.zero;
			CharacterActor.IsKinematic = true;
			CharacterActor.alwaysNotGrounded = true;
			StartCoroutine(MoveUp());
		}

		public override void ExitBehaviour( float dt, CharacterState toState )
		{
			CharacterActor.IsKinematic = false;
			CharacterActor.alwaysNotGrounded = false;
			// Grounding is forced because alwaysNotGrounded was holding the actor airborne.
			CharacterActor.ForceGrounded();
			StopAllCoroutines();
		}

		public override void UpdateBehaviour( float dt )
		{

		}

	}

}
