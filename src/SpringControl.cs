/*
 * Swings a transform's local z angle like a damped spring, pushed by wind, by ApplyForce and by 2D
 * trigger contact with character actors. FixedUpdate adds wind force while the object is not bent,
 * steps the spring, and writes currentPos plus _positionIncrement to the angle. OnTriggerEnter2D
 * latches onto the first actor collider and kicks the spring if that actor is airborne.
 * OnTriggerStay2D may then switch to bending, where the angle follows the actor's horizontal
 * offset instead of the simulation. OnTriggerExit2D folds that bend into the spring position so it
 * swings back; Start captures the initial z angle as the rest position.
 */
using UnityEngine;
using UnityEngine.Events;
using Lightbug.CharacterControllerPro.Core;

public class SpringControl : MonoBehaviour
{
	public enum InteractionStart {
		Center,
		Bounds
	}
	
	[System.Serializable]
	public struct Spring
	{
		[HideInInspector] public float restingPos;
		[HideInInspector] public float currentPos;
		[HideInInspector] public float velocity;
		[HideInInspector] public float acceleration;

		[Space]
		public float dampening;
		public float tension;

		/// <summary>
		/// Advances one step: velocity gains tension/60 times the distance to rest, minus a damping
		/// term, and currentPos moves by the whole velocity. With rest 0, current 10, velocity 0,
		/// tension 6, dampening 1 and deltaTime 0.02, newVelocity is -1, acceleration is -50 and
		/// currentPos becomes 9.
		/// </summary>
		public void update(float dampening, float tension, float deltaTime)
		{
			if (deltaTime <= 0) {
				return;
			}
			var dist = restingPos - currentPos;

			var newVelocity = velocity + (tension/60.0f * dist - velocity * deltaTime * dampening);
			acceleration = (newVelocity - velocity) / deltaTime;
			velocity = newVelocity;
			currentPos += velocity;
		}

		public void applyForce(float force)
		{
			velocity += force;
		}

		public void update(float deltaTime)
		{
			update(dampening, tension, deltaTime);
		}
	}
	[Range(0f,1f)]
	public float springRandomness = 0.3f;
	[Range(0f,2f)]
	public float windInfluence = 1f;
	
	public Spring spring;
	public Transform controlledTransform;
	public InteractionStart interactionStart = InteractionStart.Bounds;
	public float maxDisplacement = 30;
	public float stopAcceleration = 0.005f;
	
	[Range(1,5)]
	public int updateInterval = 2;
	public Collider2D collider;
	public bool invertDisplacement = false;
	public UnityEvent OnInteractionEvent;

	private Wind windOverride;
	private bool windOverriden = false;
	
	

	int _frameOffset;
	float _accumDeltaTime;
	Collider2D _interactingWith;
	float _positionIncrement;
	float _enterOffset;
	float _exitOffset;
	InteractionStart _interaction;
	bool _isBending;
	bool _isSimulating = false;

	bool lastWindStatus;
	FMODSimpleSoundEffect soundEffect;

	void Reset() {
		collider = GetComponent<Collider2D>();
	}

    void Awake()
    {
        if (springRandomness > 0) {
            spring.dampening += spring.dampening * Random.Range(-springRandomness,springRandomness);
            spring.tension += spring.tension * Random.Range(-springRandomness,springRandomness);
        }
        // Looks for the sound on the parent, then on the grandparent, so the object needs a
        // parent, and also a grandparent if the parent has no sound.
        soundEffect = transform.parent.GetComponent<FMODSimpleSoundEffect>();
		if (soundEffect == null) {
			soundEffect = transform.parent.parent.GetComponent<FMODSimpleSoundEffect>();
		}
    }

	public void SetWindOverride(Wind wOverride) {
		windOverride = wOverride;
		windOverriden = wOverride != null;
	}

	public void ClearWindOverride() {
		windOverride = null;
		windOverriden = false;
	}

	void OnEnable() {

		if (collider != null) {
			collider.enabled = true;
		}

		_accumDeltaTime = 0f;
	}

	void OnDisable() {
		if (collider != null) {
			collider.enabled = false;
		}
		
		_accumDeltaTime = 0f;
	}

	void Start() {
		spring.restingPos = controlledTransform.localEulerAngles.z;
		spring.currentPos = spring.restingPos;
	}

	void FixedUpdate() 
	{
		if (Time.fixedDeltaTime <= 0) {
			return;
		}

		// While bent, the spring is frozen and only the angle write below runs, driven by
		// _positionIncrement.
		if (!_isBending) {

			Wind w = windOverriden ? windOverride : GlobalBehaviour<Wind>.Instance;
			if (windInfluence > 0 && w != null && w.active) {
				_isSimulating = true;
				spring.applyForce(w.getWindForce(transform.position.x) * windInfluence);
				lastWindStatus = true;
			} else if (lastWindStatus) {
				_isSimulating = true;
				lastWindStatus = false;
			}

			if (_isSimulating) {
				spring.update(Time.deltaTime);
				// Snaps to rest and stops stepping once wind is off and this step's acceleration
				// falls under stopAcceleration.
				if (!lastWindStatus && Mathf.Abs(spring.acceleration) < stopAcceleration) {
					spring.currentPos = spring.restingPos;
					_isSimulating = false;
				}
			}
		} 

		var angles = controlledTransform.localEulerAngles;
		angles.z = spring.currentPos + _positionIncrement;
		controlledTransform.localEulerAngles = angles;

		_accumDeltaTime = 0f;
	}

	public void ApplyForce(float intensity) {
		spring.applyForce(intensity);
		_interaction = SpringControl.InteractionStart.Center;
		_isSimulating = true;
	}

	void OnTriggerEnter2D(Collider2D col) 
	{
		// Only one actor collider is tracked at a time, and colliders missing from the actor cache
		// are ignored.
		if (_interactingWith != null) {
			return;
		}
		
		CharacterActor targetActor;
		if (!CharacterActor.ActorColliderCache.TryGetValue(col, out targetActor)) {
			return;
		}
		
		_interactingWith = col;
		_enterOffset = col.transform.position.x + col.offset.x - transform.position.x;
		_interaction = interactionStart;
		if (soundEffect != null) {
			soundEffect.PlayOneShot();
		}
		// An airborne actor kicks the spring by a quarter of maxDisplacement, e.g. 7.5 for 30. The
		// sign depends on the actor's side and on whether it is falling or rising, and
		// invertDisplacement flips it.
		if (targetActor.CurrentState == CharacterActorState.NotGrounded) 
		{
			var collisionStrength = 0f;
			if (targetActor.Velocity.y < 0f) {
				if (col.transform.position.x < transform.position.x) {
					collisionStrength = (invertDisplacement) ? maxDisplacement : -maxDisplacement;
				} else {
					collisionStrength = (invertDisplacement) ? -maxDisplacement : maxDisplacement;
				}
			} else {
				if (col.transform.position.x >= transform.position.x) {
					collisionStrength = (invertDisplacement) ? maxDisplacement : -maxDisplacement;
				} else {
					collisionStrength = (invertDisplacement) ? -maxDisplacement : maxDisplacement;
				}
			}
			spring.applyForce(collisionStrength * 0.25f);
			_interaction = SpringControl.InteractionStart.Center;
			_isSimulating = true;

			OnInteractionEvent.Invoke();
		}
	}

	/// <summary>
	/// Linear remap from [min, max] to [from, to]; with min -2 and max 2, value 1 gives 0.5 for
	/// [-1, 1] and 0.75 for [0, 1]. min and max must differ.
	/// </summary>
	float map(float value, float min, float max, float from, float to) {
		return from + (((value - min)/(max-min)) * (to-from));
	}

	void OnTriggerStay2D(Collider2D col) 
	{
		if (_interactingWith != col) {
			return;
		}

		var checkOffset = col.transform.position.x - transform.TransformPoint(collider.offset).x;

		// Bounds mode bends at once, while Center mode waits until the actor's side of the
		// collider centre differs from its entry side; once bending, every stay continues it.
		if (_isBending || _interaction == InteractionStart.Bounds || (_interaction == InteractionStart.Center && Mathf.Sign(_enterOffset) != Mathf.Sign(checkOffset))) 
		{
			_isSimulating = false;
			_isBending = true;
			var size = (collider.bounds.size.x * transform.lossyScale.x * 0.5f) + (col.bounds.size.x * col.transform.lossyScale.x * 0.5f);
			var offsetPosition = 0f;
			
			
			// Center maps onto -1..1, while Bounds uses only the half on the entry side, so an
			// actor entering from the left maps to 0..1. At checkOffset 0 these give 0, 0.5 and
			// -0.5.
			if (_interaction == InteractionStart.Center) {
				offsetPosition = map(checkOffset, -size, size, -1, 1);
				
			} else if (_enterOffset < 0) {
				offsetPosition = map(checkOffset, -size, size, 0, 1);
			} else {
				offsetPosition = map(checkOffset, -size, size, -1, 0);
			}
			_positionIncrement = offsetPosition * ((invertDisplacement) ?maxDisplacement: - maxDisplacement);
		}
	}

	void OnTriggerExit2D(Collider2D col) 
	{
		if (_interactingWith != col) {
			return;
		}

		_interaction = interactionStart;
		_interactingWith = null;
		_isBending = false;
		_isSimulating = true;

		
		// Folding the bend into currentPos keeps the angle continuous, and the spring then swings
		// back to rest from there.
		spring.currentPos += _positionIncrement;
		_positionIncrement = 0f;
	}
}
